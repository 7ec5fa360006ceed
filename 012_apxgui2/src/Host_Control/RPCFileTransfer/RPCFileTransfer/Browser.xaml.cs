// using Aero;
using Newtonsoft.Json;
using Spire.Pdf;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Printing;
using System.Threading;
using System.Timers;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using GongSolutions.Wpf.DragDrop;
// using static ObbeZa.Session;
// using static ObbeZa.SessionRequestHandler;
using MenuItem = System.Windows.Controls.MenuItem;
using Application = System.Windows.Application;
using OperatingSystem = System.OperatingSystem;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
// using Wpf.Controls;
// using EditableTextBlocks;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for browser.xaml
    /// </summary>
    public partial class Browser : System.Windows.Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        #region Mouse_Over_Event
        private void Cancel_MouseEnter(object sender, MouseEventArgs e)
        {
            // The window's own Cursor is checked first, so a Wait cursor shown during a busy
            // operation is not replaced by the app-wide override.
            if(Cursor !=  System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// This restores the default arrow when the pointer leaves, unless the window is showing
        /// the Wait cursor.
        /// </summary>
        private void Cancel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        #endregion

        /// <summary>
        /// The application is first asked to shut down, and then the process is killed outright, so
        /// it ends at once whatever is still running.
        /// </summary>
        private void Deny_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        private void RPCFTViewer_Closed(object sender, EventArgs e)
        {
        }

        private void DisableSendText_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// This sets the hand cursor on entering the panel, with the same Wait check as the cancel
        /// handlers.
        /// </summary>
        private void StackPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// When the user picks an entry in the local drop-down, its display name is looked up in
        /// localDropDownDict to find the path, and that folder is then listed.
        /// </summary>
        private void LeftHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FolderItem selectedFolder = (FolderItem)LeftHeader.SelectedValue;
            // SelectedValue is null when the selection is cleared, so nothing is listed.
            if (selectedFolder == null)
            {
                return;
            }

            string selectedDrive = selectedFolder.DisplayName;
            string localPath = String.Empty;
            localDropDownDict.TryGetValue(selectedDrive, out localPath);
            // The flag is set before EnumerateFolder, so it is already true while that folder is
            // listed.
            IsPathChangedFromDropDown = true;
            EnumerateFolder(localPath);
        }
        /// <summary>
        /// This mirrors the local handler: the remote path is looked up by display name and then
        /// loaded through PopulateRemoteFolders.
        /// </summary>
        private void RightHeader_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FolderItem selectedFolder = (FolderItem)RightHeader.SelectedValue;
            if (selectedFolder == null)
            {
                return;
            }

            string selectedDrive = selectedFolder.DisplayName;
            string localPath = String.Empty;
            RemoteDropDownDict.TryGetValue(selectedDrive, out localPath);
            IsRightDropDownSelected = true;
            PopulateRemoteFolders(localPath, false);
        }

        /// <summary>
        /// IsCtlPressed is a single flag shared by both listings; it is set here and cleared by the
        /// KeyUp handlers. It lets the PreviewKeyUp handlers recognise Ctrl shortcuts.
        /// </summary>
        private void LeftFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = true;
            }
            // Ctrl+Up is marked handled on key-down, so the list does not move its selection up;
            // the jump to the parent folder happens on key-up instead.
            if (e.Key == Key.Up && IsCtlPressed)
            {
                e.Handled = true;
                return;
            }
            // R starts a search in the left listing only when LeftEdit is false, so typing in an
            // edit still works. The key name "R" is passed as the search text.
            if (e.Key == Key.R && (LeftEdit == false))
            {
                e.Handled = true;
                FolderListingSearch(e.Key.ToString(), "left");
            }
            // Space is passed to the search as " ", but the event is not marked handled, so it
            // still reaches the list.
            if (e.Key == Key.Space && (LeftEdit == false))
            {
                FolderListingSearch(" ", "left");
            }
        }


        private void LeftFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = false;
            }
        }

        /// <summary>
        /// This runs on key release while Ctrl is still held: Ctrl+Backspace goes to the local home
        /// folder, and Ctrl+Up goes to the parent folder.
        /// </summary>
        private void LeftFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Back && IsCtlPressed)
            {
                LocalHome_Click(sender, e);
            }
            if (e.Key == Key.Up && IsCtlPressed)
            {
                LocalFolderUp_Click(sender, e);
            }
        }

        /// <summary>
        /// This does the same as the left key-down handler, but it checks RightEdit and searches
        /// the "right" listing.
        /// </summary>
        private void RightFolderListing_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = true;
            }
            if (e.Key == Key.Up && IsCtlPressed)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.R && (RightEdit == false))
            {
                e.Handled = true;
                FolderListingSearch(e.Key.ToString(), "right");
            }
            if (e.Key == Key.Space && (RightEdit == false))
            {
                FolderListingSearch(" ", "right");
            }
        }

        private void RightFolderListing_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Because of the else-if, a Backspace key never reaches the Ctrl+Up check. Without
            // Ctrl, Backspace does nothing here.
            if (e.Key == Key.Back)
            {
                if (IsCtlPressed)
                {
                    RemoteHome_Click(sender, e);
                }
            }
            else if (e.Key == Key.Up && IsCtlPressed)
            {
                RemoteFolderUp_Click(sender, e);
            }
        }

        /// <summary>
        /// Releasing either Ctrl key clears the shared flag, so later key presses are no longer
        /// read as shortcuts.
        /// </summary>
        private void RightFolderListing_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
            {
                IsCtlPressed = false;
            }
        }
    }
}
