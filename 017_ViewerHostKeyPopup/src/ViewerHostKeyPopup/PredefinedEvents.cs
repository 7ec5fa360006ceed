/*
 * Holds the names of named kernel objects shared between processes. The "Global\" prefix places
 * each name in the machine-wide namespace, so processes in different sessions open the same
 * object.
 */
namespace ViewerHostKeyPopup
{
    public class PredefinedEvents
    {
        #region Constructor
        /// <summary>
        /// The class has only static members, so an instance is never needed to reach them.
        /// </summary>
        public PredefinedEvents()
        {

        }
        #endregion
        /// <summary>
        /// Each name is computed during type initialization from ProductInfo.PrefixForGlobalEvents,
        /// and both sides of a signal must see the same prefix or they open different objects.
        /// These are mutable static fields, so reassigning one changes the name for every later
        /// user in this process.
        /// </summary>
        public static string HOST_KEY_POPUP_BRING_FRONT = @"Global\" + ProductInfo.PrefixForGlobalEvents + "HostKEyPoPuPBringFront";
        public static string BLANK_HOST_DRIVER_OPERATION = @"Global\" + ProductInfo.PrefixForGlobalEvents + "BlankHostDriverOperationDone";
        public static string BLANK_HOST_EVENT            = @"Global\" + ProductInfo.PrefixForGlobalEvents + "BlankHostEvent";
        public static string BLANK_HOST_SCREEN_ENABLE    = @"Global\" + ProductInfo.PrefixForGlobalEvents + "BlankHostScreenEnable";
        public static string BLANK_HOST_SCREEN_INSTALLED = @"Global\" + ProductInfo.PrefixForGlobalEvents + "BlankHostScreenInstalledEvent";
        public static string CHANGE_THEME = @"Global\" + ProductInfo.PrefixForGlobalEvents + "ChangeTheme";
        public static string HOST_AUTH_END = @"Global\" + ProductInfo.PrefixForGlobalEvents + "HostAuthEnd";
        public static string RESTART_TRIGGER = @"Global\" + ProductInfo.PrefixForGlobalEvents + "RestartTriggerEvent";
        public static string CMD_CLOSE_HOST = @"Global\" + ProductInfo.PrefixForGlobalEvents + "CMDClosehost";
        public static string CMD_HOST_AUTH_END = @"Global\" + ProductInfo.PrefixForGlobalEvents + "CMDHostAuthEnd";
        public static string CMD_UPDATE_VIEWER_NAME = @"Global\" + ProductInfo.PrefixForGlobalEvents + "CMDUpdateViewerName";
        public static string CMD_LOGOUT_HOST = @"Global\" + ProductInfo.PrefixForGlobalEvents + "CMDLogouthost";
        public static string REMOTE_REBOOT = @"Global\" + ProductInfo.PrefixForGlobalEvents + "RemoteRebootEvent";
        public static string RECORD_UPLOAD_COMPLETED = @"Global\" + ProductInfo.PrefixForGlobalEvents + "RecordUploadCompletedEvent";
        public static string FT_CLOSE_HOST = @"Global\" + ProductInfo.PrefixForGlobalEvents + "FTClosehost";
        public static string FT_SHOW_KNOWMORE = @"Global\" + ProductInfo.PrefixForGlobalEvents + "FTShowKnowMore";
    };
}
