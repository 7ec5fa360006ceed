/*
 * Shows the RPC message dialogs modally and returns whether they closed with a true result. With a
 * parent that is not minimized, the dialog is centred on the parent, and the parent is dimmed to
 * 0.7 opacity until the dialog closes; otherwise the dialog is centred on the screen.
 */
using System.Windows.Forms;
using ZalleRix.XUI;

namespace ZalleRix
{
    public class MessageBoxPopup
    {
        public static bool ShowMsgBox(System.Windows.Window parent, string displayString, int displayType = 1, string header = "")
        {
            bool isYesClicked = false;
            RPCMessageBox popup = new RPCMessageBox(displayString, displayType, header);
            if (parent == null || parent.WindowState == System.Windows.WindowState.Minimized)
            {
                popup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                popup.Owner = parent;
                popup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
            }
            popup.ShowInTaskbar = false;
            isYesClicked = (bool)popup.ShowDialog();

            // Opacity is reset for any non-null parent, including a minimized one that was never
            // dimmed.
            if (parent != null)
                parent.Opacity = 1;
            return isYesClicked;
        }

        public static bool ShowMsgBoxWithRemAll(System.Windows.Window parent, string displayString, ref bool isRemAllChkd, int displayType = 1,string header = "")
        {
            bool isYesClicked = false;
            RPCMessageBoxWithRemAll popup = new RPCMessageBoxWithRemAll(displayString, displayType, header);
            // Unlike the dialog in ShowMsgBox, this one is kept above other windows.
            popup.Topmost = true;
            if (parent == null || parent.WindowState == System.Windows.WindowState.Minimized)
            {
                popup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                popup.Owner = parent;
                popup.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
            }
            popup.ShowInTaskbar = false;
            isYesClicked = (bool)popup.ShowDialog();
            // The checkbox state is read after ShowDialog returns and is passed back through
            // isRemAllChkd.
            isRemAllChkd = popup.ChkBoxForRemAll;

            if (parent != null)
                parent.Opacity = 1;
            return isYesClicked;
        }

    }
}
