// The three prompts of the viewer:
// PromptForHostKey (personal key), FTHostAuthentication (personal key and/or Windows login of the host) and
// AdminCredAuthentication (admin credentials of the command-line viewer). Plain windows built in code with the members
// their callers read and set.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObbeZa
{
    internal static class DialogLayout
    {
        public static StackPanel Panel(Window w, string title)
        {
            w.Title = title;
            w.SizeToContent = SizeToContent.WidthAndHeight;
            w.ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(16), MinWidth = 320 };
            w.Content = panel;
            return panel;
        }

        public static void Buttons(Window w, StackPanel panel, RoutedEventHandler ok)
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
            okButton.Click += ok;
            cancelButton.Click += (s, e) => w.DialogResult = false;
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            panel.Children.Add(buttons);
        }
    }

    public class PromptForHostKey : Window
    {
        private readonly PasswordBox keyBox = new PasswordBox();

        public string NewHostKey { get; private set; }

        public PromptForHostKey(string hostDesc, string error, Window owner)
        {
            StackPanel panel = DialogLayout.Panel(this, ProductInfo.Name);
            panel.Children.Add(new TextBlock { Text = hostDesc, FontWeight = FontWeights.Bold });
            if (!string.IsNullOrEmpty(error))
                panel.Children.Add(new TextBlock { Text = error, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock { Text = "Personal key", Margin = new Thickness(0, 8, 0, 2) });
            panel.Children.Add(keyBox);
            DialogLayout.Buttons(this, panel, (s, e) =>
            {
                NewHostKey = keyBox.Password;
                DialogResult = true;
            });
            Loaded += (s, e) => keyBox.Focus();
        }
    }

    public class HostAuthenticationCredentials
    {
        public string HostPersonalKeyEntered { get; set; } = string.Empty;
        public string HostProfileUsernameEntered { get; set; } = string.Empty;
        public string HostProfilePasswordEntered { get; set; } = string.Empty;
    }

    public class FTHostAuthentication : Window
    {
        private readonly PasswordBox keyBox = new PasswordBox();
        private readonly TextBox userBox = new TextBox();
        private readonly PasswordBox passBox = new PasswordBox();
        private readonly CheckBox rememberBox = new CheckBox { Content = "Remember me", Margin = new Thickness(0, 8, 0, 0) };

        public TextBlock txtHostAuthenticationTitle = new TextBlock { FontWeight = FontWeights.Bold };
        public ConnectionAuthentication AuthenticationType { get; private set; }
        public HostAuthenticationCredentials HostAuthenticationCredentials { get; private set; } = new HostAuthenticationCredentials();

        public bool bIsRememberMeTicked
        {
            get { return rememberBox.IsChecked == true; }
            set { rememberBox.IsChecked = value; }
        }

        public FTHostAuthentication(ConnectionAuthentication authType, string error)
        {
            AuthenticationType = authType;
            StackPanel panel = DialogLayout.Panel(this, ProductInfo.Name);
            panel.Children.Add(txtHostAuthenticationTitle);
            if (!string.IsNullOrEmpty(error))
                panel.Children.Add(new TextBlock { Text = error, Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap });
            bool askKey = authType == ConnectionAuthentication.PersonalKey || authType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            bool askLogin = authType == ConnectionAuthentication.WindowsLogin || authType == ConnectionAuthentication.PersonalKeyAndWindowsLogin;
            if (askKey)
            {
                panel.Children.Add(new TextBlock { Text = "Personal key", Margin = new Thickness(0, 8, 0, 2) });
                panel.Children.Add(keyBox);
            }
            if (askLogin)
            {
                panel.Children.Add(new TextBlock { Text = "Windows user name", Margin = new Thickness(0, 8, 0, 2) });
                panel.Children.Add(userBox);
                panel.Children.Add(new TextBlock { Text = "Windows password", Margin = new Thickness(0, 8, 0, 2) });
                panel.Children.Add(passBox);
            }
            panel.Children.Add(rememberBox);
            DialogLayout.Buttons(this, panel, (s, e) =>
            {
                HostAuthenticationCredentials = new HostAuthenticationCredentials
                {
                    HostPersonalKeyEntered = askKey ? keyBox.Password : string.Empty,
                    HostProfileUsernameEntered = askLogin ? userBox.Text : string.Empty,
                    HostProfilePasswordEntered = askLogin ? passBox.Password : string.Empty
                };
                DialogResult = true;
            });
        }
    }

    public class AdminCredAuthentication : Window
    {
        public CheckBox SaveCredentials_CheckBox = new CheckBox { Content = "Always use these credentials", Margin = new Thickness(0, 8, 0, 0) };
        public TextBlock WAHeader = new TextBlock { Text = "Enter administrator credentials of the remote computer", TextWrapping = TextWrapping.Wrap };
        public TextBox WAUsernameTB = new TextBox();
        public PasswordBox WAPasswordTB = new PasswordBox();
        public bool bError;
        public bool bAlways;
        public string NewWinUser = string.Empty;
        public string NewWinPass = string.Empty;
        // The user name as typed (domain\user or user); NewWinUser is the same value passed on to the host.
        public string strEnteredUserName = string.Empty;

        public AdminCredAuthentication()
        {
            StackPanel panel = DialogLayout.Panel(this, ProductInfo.Name);
            panel.Children.Add(WAHeader);
            panel.Children.Add(new TextBlock { Text = "User name", Margin = new Thickness(0, 8, 0, 2) });
            panel.Children.Add(WAUsernameTB);
            panel.Children.Add(new TextBlock { Text = "Password", Margin = new Thickness(0, 8, 0, 2) });
            panel.Children.Add(WAPasswordTB);
            panel.Children.Add(SaveCredentials_CheckBox);
            DialogLayout.Buttons(this, panel, (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(WAUsernameTB.Text))
                {
                    WAHeader.Text = "Enter the user name";
                    WAHeader.Foreground = Brushes.Red;
                    bError = true;
                    return;
                }
                strEnteredUserName = WAUsernameTB.Text.Trim();
                NewWinUser = strEnteredUserName;
                NewWinPass = WAPasswordTB.Password;
                bAlways = SaveCredentials_CheckBox.IsChecked == true;
                DialogResult = true;
            });
            Loaded += (s, e) => WAUsernameTB.Focus();
        }
    }
}
