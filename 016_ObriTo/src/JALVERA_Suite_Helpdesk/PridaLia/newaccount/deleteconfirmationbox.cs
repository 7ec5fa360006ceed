/*
 * A modal delete prompt whose result is read from windowResult after it closes: true for delete,
 * false for cancel, null when closed through the image.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObriTo
{
    public partial class DeleteConfirmationBox : Window
    {
        /// <summary>
        /// Starts as false, so a window closed any other way reads as a cancel.
        /// </summary>
        public bool? windowResult = false;

        public DeleteConfirmationBox()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            windowResult = false;
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            windowResult = true;
            Close();
        }

        private void Mouse_Hand(object sender, MouseEventArgs e)
        {
            // Leaves a busy wait cursor in place rather than replacing it.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void Mouse_Arrow(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Null tells the caller the dialog was dismissed rather than answered.
            windowResult = null;
            Close();
        }
    }
}
