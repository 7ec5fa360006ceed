/*
 * Shows a type-driven message window like the plain message box, plus a checkbox whose state is
 * copied into ChkBoxForRemAll when either button closes the dialog. A caller opens the window,
 * then reads DialogResult and ChkBoxForRemAll afterwards. Only display types 0 to 3 change the
 * layout here. In type 1 the acceptance button is the second one, captioned OK, with the first
 * button hidden.
 */
using ObbeZa.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for RPCMessageBoxWithRemAll.xaml
    /// </summary>
    public partial class RPCMessageBoxWithRemAll : Window
    {
        private int m_nDisplayType;
        /// <summary>
        /// Backing field for ChkBoxForRemAll; it stays false until a button handler copies the
        /// checkbox state into it.
        /// </summary>
        bool chkBoxForRemAll;
     
        public RPCMessageBoxWithRemAll()
        {
            InitializeComponent();
        }

        public bool ChkBoxForRemAll { get => chkBoxForRemAll; set => chkBoxForRemAll = value; }

        public RPCMessageBoxWithRemAll(string displayString, int displayType = 1, string header = "")
        {
            InitializeComponent();
            // Long checkbox captions are cut to 24 characters plus an ellipsis, and the full text
            // moves to the tooltip; for example, a 40-character caption shows 27 characters.
            // Captions of 25 to 30 characters are not shortened.
            if (this.RemAllChkd.Content.ToString().Length > 30)
            {
                this.RemAllChkd.ToolTip = this.RemAllChkd.Content.ToString();
                this.RemAllChkd.Content = this.RemAllChkd.Content.ToString().Substring(0, 24) + "...";
            }
            else
            {
                this.RemAllChkd.Content = this.RemAllChkd.Content;
            }
            m_nDisplayType = displayType;
            bool singleLine = false;
            
            // Messages of 70 characters or fewer are centered; longer ones keep the XAML
            // alignment.
            if (displayString.Length <= 70)
                singleLine = true;
            rpcLabel.Text = displayString;
            // An empty header uses the formatted confirmation heading, and a Helpdesk product
            // overrides either choice just below.
            if(header =="")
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
                // Type 1 shows the second button captioned OK and hides the first; Button_Click_1
                // then returns true because the stored type is 1.
                rpcMsgCancel.Content = strings.String_OK;
                rpcMsgCancel.Focus();
                rpcMsgCancel.Visibility = Visibility.Visible;
                rpcMsgOk.Visibility = Visibility.Hidden;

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

            // Applied after the layout so every type gets the Helpdesk logo; a load failure is
            // only logged.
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
            this.DialogResult = true;
            // Read after DialogResult is set; IsChecked.Value throws if the checkbox is in its
            // indeterminate null state.
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // Type 1 maps this button to acceptance, matching its OK caption in that layout; every
            // other type reports false.
            if (m_nDisplayType == 1)
                this.DialogResult = true;
            else
                this.DialogResult = false;
            ChkBoxForRemAll = RemAllChkd.IsChecked.Value;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void rpcMsgOk_MouseEnter(object sender, MouseEventArgs e)
        {
            // Compares the window's own Cursor property, not Mouse.OverrideCursor, before setting
            // the application-wide override.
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
