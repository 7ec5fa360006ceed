using System.Windows;

namespace ObbeZa
{
    // Opens the FT viewer's message boxes over a parent window (dimmed while the box is open) and returns the user's answer
    public class CommonUtilityFunctions
    {
        // Callers pass either an RPCConstants.MessageBoxType value or a Win32 MB_* style (CBTHook.MessageBoxType):
        // an OK/Cancel style asks yes or no, any other style only informs.
        private static int ToDisplayType(int displayType)
        {
            if (displayType <= (int)RPCConstants.MessageBoxType.YESNOBOX)
                return displayType;
            return (displayType & 0xF) == 0x1 ? (int)RPCConstants.MessageBoxType.YESNOBOX : (int)RPCConstants.MessageBoxType.OKBOX;
        }

        private static bool ShowOver(Window parent, Window msg_box)
        {
            if ((parent == null) || (parent.WindowState == WindowState.Minimized) || !parent.IsLoaded)
            {
                msg_box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                msg_box.Owner = parent;
                msg_box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
            }
            msg_box.ShowInTaskbar = false;
            bool bResult = msg_box.ShowDialog() == true;
            if (parent != null)
                parent.Opacity = 1;
            return bResult;
        }

        public static bool ShowMsgBox(Window parent, string displayString, int displayType = (int)RPCConstants.MessageBoxType.RETRYBOX, string header = "")
        {
            return ShowOver(parent, new RPCMessageBox(displayString, ToDisplayType(displayType), header));
        }

        public static bool ShowSmallMsgBox(Window parent, string displayString, int displayType = (int)RPCConstants.MessageBoxType.RETRYBOX, string header = "")
        {
            return ShowOver(parent, new RPCSmallMessageBox(displayString, ToDisplayType(displayType), header));
        }

        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool isRemAllChkd, int displayType = (int)RPCConstants.MessageBoxType.RETRYBOX, string header = "")
        {
            var msg_box = new RPCMessageBoxWithRemAll(displayString, ToDisplayType(displayType), header);
            msg_box.Topmost = true;
            bool bResult = ShowOver(parent, msg_box);
            isRemAllChkd = msg_box.ChkBoxForRemAll;
            return bResult;
        }
    }
}
