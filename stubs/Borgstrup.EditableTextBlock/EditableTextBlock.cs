// Stand-in for Borgstrup.EditableTextBlock (a TextBlock that turns into a TextBox for renaming in place), which no registry serves.
// Written from its callers: Text, IsEditable and IsInEditMode; Enter or losing focus ends the edit, Escape restores the old text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Borgstrup.EditableTextBlock
{
    public class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock),
            new PropertyMetadata(false, (d, e) => ((EditableTextBlock)d).ShowMode()));

        private readonly TextBlock textBlock = new TextBlock();
        private readonly TextBox textBox = new TextBox();
        private string oldText;

        public EditableTextBlock()
        {
            textBlock.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Text") { Source = this });
            textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Text") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
            textBox.KeyDown += TextBox_KeyDown;
            textBox.LostKeyboardFocus += (s, e) => IsInEditMode = false;
            Content = textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value && IsEditable); }
        }

        private void ShowMode()
        {
            if (IsInEditMode)
            {
                oldText = Text;
                Content = textBox;
                textBox.Focus();
                textBox.SelectAll();
            }
            else
            {
                Content = textBlock;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                IsInEditMode = false;
            }
            else if (e.Key == Key.Escape)
            {
                Text = oldText;
                IsInEditMode = false;
            }
        }
    }
}
