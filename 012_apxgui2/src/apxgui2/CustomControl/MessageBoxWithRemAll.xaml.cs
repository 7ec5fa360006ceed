/*
 * Shows a confirmation dialog with a checkbox and returns both the button choice (via
 * DialogResult) and the checkbox state (via ChkBoxForRemAll). The constructor first shortens a
 * long checkbox caption. It then fills in the message and heading and applies a button and size
 * layout chosen by an RPCConstants.MessageBoxType value. The heading and logo are replaced when
 * App.strProductname equals a fixed product name. Both click handlers copy the checkbox state
 * before closing, so a caller reads ChkBoxForRemAll after ShowDialog returns.
 */
using System;
// using RPCFTViewer.UtilityClasses;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for MessageBoxWithRemAll.xaml
    /// </summary>
    public partial class RPCMessageBoxWithRemAll : Window
    {
        /// <summary>
        /// Display type from the constructor; Button_Click_1 uses it to pick its result.
        /// </summary>
        private int m_nDisplayType;
        /// <summary>
        /// Backing field for ChkBoxForRemAll; it stays false until a button handler runs.
        /// </summary>
        private bool chkBoxForRemAll;

        /// <summary>
        /// Only loads the XAML; no truncation, text or layout is applied.
        /// </summary>
        public RPCMessageBoxWithRemAll()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Written by both click handlers just before closing; it keeps its last value if the
        /// window is closed any other way.
        /// </summary>
        public bool ChkBoxForRemAll
        {
            get { return chkBoxForRemAll; }
            set { chkBoxForRemAll = value; }
        }

        /// <summary>
        /// displayString must be non-null because its Length is read; an empty header selects the
        /// localized confirmation title.
        /// </summary>
        public RPCMessageBoxWithRemAll(string displayString, int displayType = (int)RPCConstants.MessageBoxType.RETRYBOX, string header = "")        {

            InitializeComponent();
            // A caption longer than 30 characters is cut to its first 24 plus "...", and the full
            // text moves to the tooltip; for example, a 35-character caption shows as 27
            // characters. Content must be non-null here.
            if (RemAllChkd.Content.ToString().Length > 30)
            {
                RemAllChkd.ToolTip = RemAllChkd.Content.ToString();
                RemAllChkd.Content = RemAllChkd.Content.ToString().Substring(0, 24) + "...";
            }
            else
            {
                RemAllChkd.Content = RemAllChkd.Content;
            }
            m_nDisplayType = displayType;
            bool isShortMessage = false;
            // Text of 70 characters or fewer is treated as short and centred by each type branch.
            if (displayString.Length <= 70)
            {
                isShortMessage = true;
            }
            rpcLabel.Text = displayString;
            if (header == "")
            {
                headingLabel.Content = ObbeZa.Properties.strings.String_RemotePCConfirmation;
            }
            else
            {
                headingLabel.Content = header;
            }
            // Runs after the header choice, so it overrides an explicit header as well.
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    headingLabel.Content = "Helpdesk";
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
            // The OK layout is a 250x150 window with a 204.113x30 centred label at (19,67) and one
            // button at (130,90).
            if (displayType == (int)RPCConstants.MessageBoxType.OKBOX)
            {
                rpcMsgOk.Visibility = System.Windows.Visibility.Visible;
                rpcMsgOk.Focus();
                rpcLabel.Margin = new Thickness(19, 67, 0, 0);
                rpcLabel.Width = 204.113;
                rpcLabel.Height = 30;
                rpcLabel.TextAlignment = System.Windows.TextAlignment.Center;
                rpcMsgOk.Margin = new Thickness(130, 90, 0, 0);
                rpcMsgCancel.Visibility = Visibility.Collapsed;
                Height = 150;
                Width = 250;
                if (isShortMessage)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            // The retry layout hides the first button and shows the second captioned OK, so the
            // click reaches Button_Click_1, which returns true for this type.
            if (displayType == (int)RPCConstants.MessageBoxType.RETRYBOX)
            {
                rpcMsgCancel.Content = ObbeZa.Properties.strings.String_OK;
                rpcMsgCancel.Focus();
                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Collapsed;
                if (isShortMessage)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            // Both buttons remain visible, relabelled Yes and No, and Yes has focus.
            if (displayType == (int)RPCConstants.MessageBoxType.YESNOBOX)
            {
                rpcMsgOk.Content = ObbeZa.Properties.strings.String_Yes;
                rpcMsgOk.Focus();
                rpcMsgCancel.Content = ObbeZa.Properties.strings.String_No;
                if (isShortMessage)
                {
                    rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                }
            }
            // The cancel type only adjusts the label alignment.
            if (displayType == (int)RPCConstants.MessageBoxType.CANCELBOX && isShortMessage)
            {
                rpcLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    // An image load failure is logged and the XAML logo stays.
                    MessageBoxLogo.Source = new BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
        }

        /// <summary>
        /// DialogResult is set first; the handler keeps running and records the checkbox before
        /// closing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            Close();
        }

        /// <summary>
        /// True for RETRYBOX, false for all other types.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (m_nDisplayType == (int)RPCConstants.MessageBoxType.RETRYBOX)
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
            // IsChecked is a nullable bool, so Value throws if the checkbox is ever in its
            // indeterminate state.
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            Close();
        }

        /// <summary>
        /// Lets the window be dragged by a left-button press on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Changes the application-wide override cursor, not just this window's, except while the
        /// wait cursor is shown.
        /// </summary>
        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Resets the override to the arrow under the same wait-cursor condition.
        /// </summary>
        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
