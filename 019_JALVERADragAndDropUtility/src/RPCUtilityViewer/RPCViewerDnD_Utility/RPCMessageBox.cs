using System.Windows;
using System.Windows.Controls;

namespace ZalleRix.XUI
{
    // Prompt window used by MessageBoxPopup: the message, a header, and Yes/No (or OK alone for displayType 0).
    // ShowDialog returns true when Yes/OK is clicked.
    public class RPCMessageBox : Window
    {
        protected readonly StackPanel panel = new StackPanel { Margin = new Thickness(16) };

        public RPCMessageBox(string displayString, int displayType = 1, string header = "")
        {
            Title = string.IsNullOrEmpty(header) ? "Confirmation" : header;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            MaxWidth = 480;
            panel.Children.Add(new TextBlock { Text = displayString, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            Content = panel;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button yes = new Button { Content = displayType == 0 ? "OK" : "Yes", MinWidth = 70, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            yes.Click += (s, e) => DialogResult = true;
            buttons.Children.Add(yes);
            if (displayType != 0)
            {
                Button no = new Button { Content = "No", MinWidth = 70, IsCancel = true };
                no.Click += (s, e) => DialogResult = false;
                buttons.Children.Add(no);
            }
            Loaded += (s, e) => panel.Children.Add(buttons);
        }
    }

    // The same prompt with a "Do this for all items" box, read back through ChkBoxForRemAll.
    public class RPCMessageBoxWithRemAll : RPCMessageBox
    {
        private readonly CheckBox RemAllChkd = new CheckBox { Content = "Do this for all remaining items", Margin = new Thickness(0, 0, 0, 12) };

        public bool ChkBoxForRemAll
        {
            get { return RemAllChkd.IsChecked == true; }
            set { RemAllChkd.IsChecked = value; }
        }

        // The box was ticked together with "No": skip all the remaining items.
        public bool ChkBoxForRemAll1
        {
            get { return RemAllChkd.IsChecked == true && DialogResult != true; }
        }

        public RPCMessageBoxWithRemAll(string displayString, int displayType = 1, string header = "")
            : base(displayString, displayType, header)
        {
            panel.Children.Add(RemAllChkd);
        }
    }
}
