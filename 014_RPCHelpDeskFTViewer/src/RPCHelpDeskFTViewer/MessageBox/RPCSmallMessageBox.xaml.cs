/*
 * Displays the compact variant of the type-driven message window for display types 0 to 3, with an
 * option that hides the only button of type 1. The stored type decides whether the second button's
 * handler reports true, while the first handler reports true in every case. Helpdesk builds swap
 * the heading and, after the layout is chosen, the logo. The window can be dragged with the left
 * mouse button.
 */
using ObbeZa.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCSmallMessageBox.xaml
    /// </summary>
    public partial class RPCSmallMessageBox : Window
    {
        /// <summary>
        /// Display type kept for Button_Click_1, which treats type 1 as acceptance.
        /// </summary>
        private int m_nDisplayType;
        public RPCSmallMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// hideokbutton matters only for type 1; displayString must be non-null because its Length
        /// is read first.
        /// </summary>
        public RPCSmallMessageBox(string displayString, int displayType = 1, string header = "", bool hideokbutton = false)
        {
            InitializeComponent();

            m_nDisplayType = displayType;
            bool singleLine = false;

            // Messages of 70 characters or fewer are centered; a 71-character message keeps the
            // XAML alignment.
            if (displayString.Length <= 70)
                singleLine = true;

            rpcLabel.Text = displayString;
            // An empty header uses the formatted confirmation heading, and the Helpdesk check
            // below overrides either choice.
            if (header == "")
                headingLabel.Content = string.Format(strings.String_RemotePCConfirmation, ProductInfo.Name);
            else
                headingLabel.Content = header;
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

            //Actual message and ok button without cancel, for message info, ok then close
            if (displayType == 0)
            {
                rpcMsgOk.Visibility = Visibility.Visible;
                rpcMsgOk.Focus();

                // Type 0 reduces the window to 250 by 150 and places a centered label, 30 high,
                // above a single OK button.
                rpcLabel.Margin = new Thickness(19, 67, 0, 0);
                rpcLabel.Width = 204.113;
                rpcLabel.Height = 30;
                rpcLabel.TextAlignment = TextAlignment.Center;

                rpcMsgOk.Margin = new Thickness(130, 90, 0, 0);
                rpcMsgCancel.Visibility = Visibility.Hidden;

                Height = 150;
                Width = 250;

                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            if (displayType == 1)
            {
                // Type 1 puts the OK caption on the second button and hides the first, so
                // acceptance comes from Button_Click_1 returning true for type 1.
                rpcMsgCancel.Content = strings.String_OK;
                rpcMsgCancel.Focus();
                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Hidden;

                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;

                // With hideokbutton set, type 1 shows no button at all, so neither click handler
                // can answer the dialog.
                if (hideokbutton)
                {
                    rpcMsgCancel.Visibility = Visibility.Hidden;
                }
            }

            //Question with Yes/No options
            if (displayType == 3)
            {
                // Type 3 turns the two buttons into Yes and No; Yes reports true and No reports
                // false.
                rpcMsgOk.Content = strings.String_Yes;
                rpcMsgOk.Focus();
                rpcMsgCancel.Content = strings.String_No;
                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            //Text display only.
            if (displayType == 2)
            {
                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Runs after the layout branches so every type gets the Helpdesk logo; a load failure
            // is logged and the XAML image stays.
            if (App.strProductname == "Helpdesk")
            {
                try
                {
                    SmallMessageBoxLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult ends a ShowDialog call with true; it throws if the window was
            // opened with Show.
            this.DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // Only type 1 makes this button report true; types 0, 2 and 3 report false.
            if (m_nDisplayType == 1)
                this.DialogResult = true;
            else
                this.DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // Checks the window's own Cursor before setting the application-wide override to a
            // hand.
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
