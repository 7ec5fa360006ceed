/*
 * Declares shared identifiers: numeric command and module codes, a product type enum, and string
 * constants naming an INI settings file and its section and key names.
 */
using Newtonsoft.Json;
using System.Net.Sockets;
using ViewerHostKeyPopup;

namespace ViewerHostKeyPopup
{
    enum Command
    {
        /// <summary>
        /// Set explicitly to 1, so the enum's default value 0 matches no named command.
        /// </summary>
        ProcessID = 1
    };
    enum Module
    {
        ViewerKeyPopUp = 1
    };

    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop,
        HelpDesk
    }

    static class RPCConstants
    {
        public const string RPC_INI_FILE_NAME = "RPCSettings.ini";
        public const string RPC_USERNAME = "Username";
        public const string RPC_INI_SEC_Desktop_Click = "DesktopIconClick";
        public const string RPC_INI_SET_RK = "RememberKey";
        public const string RPC_INI_SEC_ADV = "Advanced Settings";
        public const string RPC_INI_SEAPERFORMANCE = "SeaPerformance";
        public const string RPC_INI_SEC_GEN = "General Settings";
    }

}
