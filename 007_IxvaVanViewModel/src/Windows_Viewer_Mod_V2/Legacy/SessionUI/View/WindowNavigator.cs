/*
 * Shows modal confirmation and authentication dialogs and chooses each dialog's owner. With
 * integration enabled and a parent handle given, a native window becomes the owner through Win32
 * calls; it is disabled while the dialog is open and re-enabled afterwards. Otherwise the WPF main
 * window is the owner, or the dialog is centred and kept on top. Both show methods use the same
 * sequence: notify the overlay callback with true, build the view model and window, set the owner,
 * show modally, restore the owner, dispose, and notify with false. interop and darkwindow hold
 * state for the open dialog, so only one dialog at a time can use them.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using IxvaVan.ViewModel;
using IxvaVan.Wrapper;

namespace IxvaVan.Common
{
    public class WindowNavigator
    {
        #region Code for set owner window

        /// <summary>
        /// Disabling the native owner blocks its mouse and keyboard input while the modal dialog is
        /// open; resetOwnerOnExit turns it back on.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "EnableWindow", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern Boolean EnableWindow(IntPtr hwnd, Boolean enable);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetActiveWindow", SetLastError = true)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetFocus", SetLastError = true)]
        static extern IntPtr SetFocus(IntPtr hWnd);
        /// <summary>
        /// Non-null only while a dialog owned by a native handle is open. Darkwindow_Closing and
        /// resetOwnerOnExit use it to find that owner.
        /// </summary>
        System.Windows.Interop.WindowInteropHelper interop = null;
        /// <summary>
        /// The dialog currently shown. The closing handler reads it to unsubscribe itself.
        /// </summary>
        private System.Windows.Window darkwindow = null;
        #endregion

        public void ShowConfirmationWindow(string title, string message, System.Action OnYesClicked, Action<bool> transparentScreenNotify, string
            parentHandle, bool isYesButtonVisible = true, bool isCancelButtonVisible = true, string yesokText = "")
        {
            if (transparentScreenNotify != null)
            {
                transparentScreenNotify(true);
            }
            var viewmodel = new ConfirmationWindowViewModel(title, message, OnYesClicked, isYesButtonVisible, isCancelButtonVisible, yesokText);
            darkwindow = new View.ConfirmationWindow
            {
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DataContext = viewmodel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.Height,
                Width = 350,
                Background = System.Windows.Media.Brushes.Transparent,
            };
            // The owner must be set before ShowDialog; ShowDialog blocks here until the dialog
            // closes.
            this.setWindowOwner(parentHandle, darkwindow);
            darkwindow.ShowDialog();
            // Runs after ShowDialog returns, so the native owner is re-enabled only once the
            // dialog has closed.
            resetOwnerOnExit();
            if (viewmodel != null)
            {
                viewmodel.Dispose();
                viewmodel = null;
                darkwindow = null;
                interop = null;
            }

            if (transparentScreenNotify != null)
            {
                transparentScreenNotify(false);
            }
        }

        public void ShowAuthenticationWindow(ConnectionItemModel connection, out AuthenticationViewModel viewModel, LoginCredentialWrapper wrapper, string title, Action<LoginCredentialWrapper> ConnectAction, Action<bool> transparentScreenNotify,
                    Action windowCloseAction, string parentHandle, bool isAuthenticationfail, string errormsg)
        {
            if (transparentScreenNotify != null)
            {
                transparentScreenNotify(true);
            }
            // The out parameter gives the caller the view model while the dialog is shown.
            viewModel = new AuthenticationViewModel(connection, wrapper, title, ConnectAction, windowCloseAction, isAuthenticationfail, errormsg);
            darkwindow = new View.AuthenticationWindow
            {
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                DataContext = viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Background = System.Windows.Media.Brushes.Transparent,
                SizeToContent = SizeToContent.Height,
                Width = 350,
            };
            this.setWindowOwner(parentHandle, darkwindow);
            darkwindow.ShowDialog();
            resetOwnerOnExit();
            if (viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
                darkwindow = null;
                interop = null;
            }

            if (transparentScreenNotify != null)
            {
                transparentScreenNotify(false);
            }
        }

        /// <summary>
        /// The native-handle branch requires Global.IntegrationLevel above zero and a non-blank
        /// handle. The handle is parsed as a decimal number, so text that is not numeric makes
        /// Convert.ToInt64 throw before any window is shown.
        /// </summary>
        private void setWindowOwner(string parentHandle, Window darkwindow)
        {
            if (Global.IntegrationLevel > 0 && !string.IsNullOrWhiteSpace(parentHandle))
            {
                interop = new System.Windows.Interop.WindowInteropHelper(darkwindow);
                interop.Owner = new IntPtr(Convert.ToInt64(parentHandle));
                EnableWindow(interop.Owner, false);
                darkwindow.Closing += Darkwindow_Closing;
            }
            else
            {
                // When the main window is inactive, the dialog is not owned. It is centred on
                // screen and kept topmost so it still appears in front.
                if (System.Windows.Application.Current.MainWindow.IsActive)
                {
                    darkwindow.Owner = System.Windows.Application.Current.MainWindow;
                }
                else
                {
                    darkwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    darkwindow.Topmost = true;
                }
            }
        }

        /// <summary>
        /// Gives focus and activation back to the native owner while the dialog closes, then
        /// unsubscribes so the handler does not stay attached to the window.
        /// </summary>
        private void Darkwindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (interop != null)
            {
                SetFocus(interop.Owner);
                SetActiveWindow(interop.Owner);
                if (darkwindow != null)
                {
                    darkwindow.Closing -= Darkwindow_Closing;
                }
            }
        }

        /// <summary>
        /// Does nothing in the main-window branch, because interop is set only when a native handle
        /// was used.
        /// </summary>
        private void resetOwnerOnExit()
        {
            if (interop != null)
            {
                EnableWindow(interop.Owner, true);
            }
        }
    }
}
