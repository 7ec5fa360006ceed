/*
 * Shows modal message boxes centered on a parent window, or on the screen when there is no parent
 * or the parent is minimized. The parent is dimmed while the dialog is open. The second helper
 * also hands back the state of the dialog's two check boxes through ref parameters.
 */
using ZalleRix.XUI;
using System;
using System.Windows;

namespace ZalleRix.CommonClasses
{
    /// <summary>
    /// Enum for upload and download
    /// </summary>
    public enum ft_type {ft_upload, ft_download };
    /// <summary>
    /// Class for common utility functions
    /// </summary>
    public class CommonUtilityFunctions
    {
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            var msg_box = new RPCMessageBox(displayString, displayType, header);

            if ( (parent == null) ||(parent.WindowState == WindowState.Minimized) )
            {
                msg_box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                msg_box.Owner = parent;
                msg_box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Opacity 0.7 dims the owner while the modal box is open; it is set back to 1
                // after ShowDialog returns.
                parent.Opacity = 0.7;
            }

            msg_box.ShowInTaskbar = false;
            bool bResult = (bool)msg_box.ShowDialog();
            if (parent != null )
            parent.Opacity = 1;

            return bResult;
        }

        /// <summary>
        /// Works like ShowMsgBox but keeps the dialog topmost. After the dialog closes, it copies
        /// ChkBoxForRemAll into isRemAllChkd and ChkBoxForRemAll1 into isRemAllNotOverride.
        /// </summary>
        public static bool ShowMsgBoxWithRemAll(Window parent, string displayString, ref bool isRemAllChkd, ref bool isRemAllNotOverride, int displayType = 1, string header = "")
        {
            var msg_box = new RPCMessageBoxWithRemAll(displayString, displayType, header);
            msg_box.Topmost = true;
            if ((parent == null) || (parent.WindowState == WindowState.Minimized))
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
            bool bResult = (bool)msg_box.ShowDialog();

            // The check box values are read after ShowDialog returns, so they hold what the user
            // chose before closing.
            isRemAllChkd = msg_box.ChkBoxForRemAll;
            isRemAllNotOverride = msg_box.ChkBoxForRemAll1;
            if (parent != null)
            parent.Opacity = 1;

            return bResult;
        }
    }
}
