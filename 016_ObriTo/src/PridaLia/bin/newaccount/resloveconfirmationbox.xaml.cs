using System.Windows;
using System.Windows.Input;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ResloveConfirmationBox.xaml
    /// </summary>
    public partial class ResloveConfirmationBox : Window
    {
        /// <summary>
        /// Tri-state result: true for Yes, false for No, null for the close image. It stays false
        /// if the window is closed any other way.
        /// </summary>
        public bool? windowResult = false;

        public ResloveConfirmationBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This function is used to change the mouse cursor type as Hand.
        /// </summary>
        private void Mouse_Hand(object sender, MouseEventArgs e)
        {
            // Keeps the hand cursor from replacing the wait cursor while the window is busy.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// This function is used to change the mouse cursor type as Arrow.
        /// </summary>
        private void Mouse_Arrow(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Click event for Yes button if clicked result will be true. 
        /// </summary>
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            windowResult = true;
            this.Close();
        }

        /// <summary>
        /// Click event for No button if clicked result will be false. 
        /// </summary>
        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            windowResult = false;
            this.Close();
        }

        /// <summary>
        /// Click event for Close button if clicked result will be Null. 
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            windowResult = null;
            this.Close();
        }
    }
}
