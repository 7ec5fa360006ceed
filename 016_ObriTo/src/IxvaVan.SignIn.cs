using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// The sign-in screens of the main window (LoginGrid, Controller "6"; SSOLoginGrid, Controller "11"): their buttons,
    /// keys, remember-me boxes and saved-account list, and the sign-in again at start.
    /// </summary>
    public partial class IxvaVan : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Start after a sign-in that exit left in place ([DesktopIconClick] Login=true): with remember-me set, signs in again
        /// with the stored user and password; otherwise the login screen.
        /// </summary>
        private void AutoSignIn()
        {
            string storedPassword = string.Empty;
            DecryptPasswords(ini.Read("Password", "DesktopIconClick"), ref storedPassword);
            if (!App.m_bRememberAutoLogin || string.IsNullOrEmpty(storedPassword))
            {
                ini.Write("Login", "false", "DesktopIconClick");
                ShowGrid(0);
                return;
            }
            username.Text = ini.Read("Username", "DesktopIconClick");
            password.Password = storedPassword;
            ShowGrid(0);
            UsernameIntellisense.Visibility = Visibility.Hidden;
            LoginErrorText.Text = string.Empty;
            StartLogin();
        }

        private void SSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = true;
            LoginErrorText.Text = SSOLoginErrorText.Text = string.Empty;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            Controller.Text = "11";
            EnableSSOLoginButton();
        }

        private void NonSSOButton_Click(object sender, RoutedEventArgs e)
        {
            bSSOLogin = false;
            LoginErrorText.Text = SSOLoginErrorText.Text = string.Empty;
            UsernameIntellisense.Visibility = Visibility.Collapsed;
            ShowGrid(0);
        }

        // username and ssousername: Enter takes the highlighted saved account, else signs in.
        private void username_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            e.Handled = true;
            if (UsernameIntellisense.Visibility == Visibility.Visible && UsernameIntellisense.SelectedItem != null)
                TakeIntellisenseUsername();
            else if (sender == ssousername)
                SSOLoginGrid_KeyDown(sender, e);
            else
                LoginButton_Click(sender, e);
        }

        private void SSOLoginGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && SSOLoginButton.Visibility == Visibility.Visible)
            {
                e.Handled = true;
                SSOLoginButton_Click(sender, e);
            }
        }

        private void username_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntellisenseForUsername();
            Intellisense = true;
        }

        private void ssousername_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            username_MouseLeftButtonDown(sender, e);
        }

        private void ssousername_TextChanged(object sender, TextChangedEventArgs e)
        {
            IntellisenseForUsername();
            SSOLoginErrorText.Text = string.Empty;
        }

        // The arrow of the SSO e-mail box opens or closes the list of all saved accounts.
        private void SSODropDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (UsernameIntellisense.Visibility == Visibility.Visible || StoredUsernameCompleteList.Count < 1)
            {
                UsernameIntellisense.Visibility = Visibility.Hidden;
                return;
            }
            UsernameIntellisense.ItemsSource = StoredUsernameCompleteList;
            UsernameIntellisense.Items.Refresh();
            UsernameIntellisense.Visibility = Visibility.Visible;
            Intellisense = true;
        }

        // A click in the saved-account list: the window's MouseDown keeps the list open (Intellisense), and the clicked row is taken.
        private void UsernameIntellisense_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Intellisense = true;
            UsernameIntellisense.SelectedIndex = -1;
        }

        private void UsernameIntellisense_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Intellisense && UsernameIntellisense.IsMouseOver && UsernameIntellisense.SelectedItem != null)
                TakeIntellisenseUsername();
        }

        private void TakeIntellisenseUsername()
        {
            string name = UsernameIntellisense.SelectedItem.ToString();
            if (bSSOLogin)
            {
                ssousername.Text = name;
                ssousername.CaretIndex = name.Length;
            }
            else
            {
                username.Text = name;
                password.Focus();
            }
            UsernameIntellisense.Visibility = Visibility.Hidden;
        }

        private void Remember_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetRememberMe(true);
        }

        private void RememberMe_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRememberMe(false);
        }

        private void SSORememberme_Checked(object sender, RoutedEventArgs e)
        {
            SetRememberMe(true);
        }

        private void Rememberme_Unchecked(object sender, RoutedEventArgs e)
        {
            SetRememberMe(false);
        }

        // The two remember-me boxes show one choice, as MainScreen_Loaded sets them; the sign-in stores it ([General Settings] RememberMe).
        private void SetRememberMe(bool remember)
        {
            RememberMeCheckBox.IsChecked = SSORemember_CheckBox.IsChecked = remember;
            App.m_bRememberAutoLogin = App.m_bRememberCheck = remember;
        }

        // Close of the SSO connecting panel: back to the SSO screen; InitiateSSOLogin drops the answer.
        private void btnSSOConnectionClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            EnableSSOLoginButton();
        }

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.vendor.example/rpcnew/signup");
        }
    }
}
