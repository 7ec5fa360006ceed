/*
 * Moves a TextBox's caret to the end of its text each time the box gets focus. OnAttached caches
 * the associated element as a TextBox and subscribes to GotFocus, and OnDetaching unsubscribes
 * through the same cached field.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace ObriTo
{
    internal class PutCursorAtEndTextBoxBehavior : Behavior<System.Windows.UIElement>
    {
        private TextBox _textBox;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Obtain a reference to the AssociatedObject in our Behavior.
            _textBox = AssociatedObject as TextBox;

            if (_textBox == null)
                return;
            
            _textBox.GotFocus += 
                TextBoxGotFocus;
        }

        protected override void OnDetaching()
        {
            // A null field means OnAttached never subscribed, so there is no handler to remove.
            if (_textBox == null)
                return;

            _textBox.GotFocus -= 
                TextBoxGotFocus;

            base.OnDetaching();
        }


        private void TextBoxGotFocus(object sender, 
            System.Windows.RoutedEventArgs routedEventArgs)
        {
            _textBox.CaretIndex = _textBox.Text.Length;
        }
    }
}
