/*
 * Shows a session-expired alert window that closes from either its OK button or its close image,
 * while hover handlers swap the application cursor to a hand and back.
 */
using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for SessionExpiredAlertPopup.xaml
    /// </summary>
    public partial class SessionExpiredAlertPopup : Window
    {
        public SessionExpiredAlertPopup()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Mouse_Hand(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies application-wide, so it is only changed while this
            // window's cursor is not Wait.
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Mouse_Arrow(object sender, MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                // Null clears the override, restoring each element's own cursor.
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void imgCloseWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
