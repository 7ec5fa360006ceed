using System.Windows;
using System.Windows.Controls;

namespace ObbeZa
{
    // Asks for the personal (host) key of a host: shows the host's description and the last error, returns the key in NewHostKey
    public class PromptForHostKey : Window
    {
        private readonly PasswordBox keyBox = new PasswordBox { Margin = new Thickness(0, 8, 0, 8) };

        public string NewHostKey { get; private set; } = string.Empty;

        public PromptForHostKey(string HostDesc, string error)
        {
            Title = ObbeZa.Properties.strings.Text_EnterPersonalKey;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var panel = new StackPanel { Margin = new Thickness(16), MinWidth = 300 };
            panel.Children.Add(new TextBlock { Text = HostDesc, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = ObbeZa.Properties.strings.Header_PersonalKey, Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(keyBox);
            if (!string.IsNullOrEmpty(error))
                panel.Children.Add(new TextBlock { Text = error, Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap });
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            var ok = new Button { Content = ObbeZa.Properties.strings.String_OK, IsDefault = true, MinWidth = 70, Margin = new Thickness(0, 0, 8, 0) };
            var cancel = new Button { Content = ObbeZa.Properties.strings.Button_Cancel, IsCancel = true, MinWidth = 70 };
            ok.Click += (s, e) => { NewHostKey = keyBox.Password; DialogResult = true; };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => keyBox.Focus();
        }
    }
}
