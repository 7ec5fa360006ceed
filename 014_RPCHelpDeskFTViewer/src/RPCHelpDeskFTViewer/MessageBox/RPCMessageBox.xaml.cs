/*
 * Builds a WPF message window whose text, heading, button captions, sizes and margins are chosen
 * by an integer display type passed to the constructor. The constructor stores that type so the
 * second click handler can decide its dialog result later, while the first handler reports true
 * for every type. Messages of 70 characters or fewer are centered. When App.strProductname is
 * "Helpdesk", the heading is replaced and, after the type-specific layout runs, the logo is too.
 * The window can be dragged with the left mouse button, and the mouse-enter and mouse-leave
 * handlers switch the application cursor between hand and arrow unless a wait cursor is active.
 */
using ObbeZa.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCMessageBox.xaml
    /// </summary>
    public partial class RPCMessageBox : Window
    {
        /// <summary>
        /// Display type kept from the constructor; Button_Click_1 reads it to decide whether its
        /// button counts as acceptance.
        /// </summary>
        private int m_nDisplayType;
        public RPCMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// displayString must be non-null, since its Length is read before anything else. Types 0
        /// to 6 each adjust the XAML layout; any other value keeps the XAML defaults, with only the
        /// text and heading set.
        /// </summary>
        public RPCMessageBox(string displayString, int displayType = 1, string header = "" )
        {
            InitializeComponent();

            m_nDisplayType = displayType;
            bool singleLine = false;

            // The 70-character threshold decides centering: a 70-character message is centered,
            // while a 71-character one keeps the XAML alignment.
            if (displayString.Length <= 70)
                singleLine = true;

            rpcLabel.Text = displayString;
            // An empty header falls back to the formatted confirmation heading with the product
            // name; the Helpdesk check below then overrides either choice.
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

                // Type 0 shrinks the window to 250 by 150 and moves the label and OK button to fit
                // the smaller frame.
                rpcLabel.Margin = new Thickness(19, 60, 0, 0);
                rpcLabel.Width = 204.113;
                rpcLabel.Height = 40;
                rpcLabel.TextAlignment = TextAlignment.Center;

                rpcMsgOk.Margin = new Thickness(130, 90, 0, 0);
                rpcMsgCancel.Visibility = Visibility.Hidden;

                Height = 150;
                Width = 250;

                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Type 1 shows only the OK button, captioned from resources and placed to the right in
            // a window 185 high.
            if (displayType == 1)
            {
                Height = 185;
                rpcMsgOk.Content = strings.String_OK;
                rpcMsgOk.Focus();
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgOk.Visibility = Visibility.Visible;
                rpcMsgOk.Margin = new Thickness (290, 110, 0, 0);               

                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            //Question with Yes/No options
            if (displayType == 3)
            {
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

            // Type 4 is the Yes/No layout of type 3 in a wider 320 by 180 window, with both
            // buttons given explicit margins so they sit side by side.
            if (displayType == 4)
            {
                rpcMsgOk.Content = strings.String_Yes;
                rpcMsgOk.Focus();
                rpcMsgCancel.Content = strings.String_No;
                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
                Width = 320;
                Height = 180;
                rpcLabel.Width = 275;
                rpcMsgOk.Margin = new Thickness(111.914, 127.370, 120.086, 15.630);
                rpcMsgCancel.Margin = new Thickness(210.914, 127.370, 21.086, 15.630);

            }
            //Save and close
            if (displayType == 5)
            {
                // Type 5 uses fixed captions and widens both buttons to 115 so the longer caption
                // fits.
                rpcMsgOk.Content = "Save and close";
                rpcMsgOk.Width = 115;
                rpcMsgOk.Focus();
                rpcMsgCancel.Content = "Close";
                rpcMsgCancel.Width = 115;
                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            //Text display only.
            if (displayType == 6)
            {
                // Type 6 hides both buttons, leaving a text-only window 185 high with no button
                // that sets DialogResult.
                Height = 185;
                rpcMsgCancel.Visibility = Visibility.Hidden;
                rpcMsgOk.Visibility = Visibility.Hidden;
                if (singleLine)
                    rpcLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Runs after the layout branches so the Helpdesk logo applies to every type; if the
            // image fails to load, the error is logged and the XAML logo stays.
            if (App.strProductname == "Helpdesk")
            {   
                try
                {
                    MessageBoxLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(ex.ToString());
                }
            }                
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog ends the dialog with true;
            // WPF throws InvalidOperationException if the window was opened with Show instead.
            this.DialogResult = true;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // For type 1 this handler also returns true, so either button means acceptance; for
            // every other type it reports false.
            if (m_nDisplayType == 1)
                this.DialogResult = true;
            else
                this.DialogResult = false;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays pressed; it has to be called
            // from a left-button-down handler like this one.
            DragMove();
        }

        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so a wait cursor set
            // elsewhere is left in place rather than replaced by the hand.
            if (Mouse.OverrideCursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Hand;
        }

        private void rpcMsgOk_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the arrow on leave, again keeping any application-wide wait cursor.
            if (Mouse.OverrideCursor != Cursors.Wait)
                Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
