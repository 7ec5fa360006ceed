namespace ObriTo
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Security.Cryptography;
    using System.Drawing;
    using System.Windows.Media.Animation;
    using Microsoft.Win32;
    using System.Windows.Interop;
    using System.Net.Sockets;
    using System.Security.Principal;
    using System.Runtime.InteropServices.ComTypes;
    using System.Management;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;



    /// <summary>
    /// Interaction logic for FavoritiesContactPopup.xaml
    /// </summary>
    public partial class FavoritiesContactPopup : Window
    {

        /// <summary>
        /// true means remote control, false means remote presentation, and null means the close
        /// image was clicked. Because it starts at false, closing any other way reads as
        /// presentation.
        /// </summary>
        public bool? windowResult = false;

        public FavoritiesContactPopup(string emialID)
        {
            InitializeComponent();
            txtEmailID.Text = emialID;
        }

        /// <summary>
        /// This method used to change cursor icon to hand icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mouse_Hand(object sender, MouseEventArgs e)
        {
            // While the window's cursor is Wait, the override is left unchanged so the busy cursor
            // is kept.
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// This method used to change cursor icon to arrow icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mouse_Arrow(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// This method used to show  full labelname as tool tip only full text is not visible in the label
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Control_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            try
            {
                // Only TextBlock senders can be measured. For any other sender the exception is
                // caught and the tooltip opens as usual.
                var control = sender as TextBlock;

                var typeface = new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch);

                // The text is measured with the block's own font settings so its width is
                // comparable with ActualWidth.
                var formattedText = new FormattedText(control.Text, Thread.CurrentThread.CurrentCulture, control.FlowDirection, typeface, control.FontSize, control.Foreground);

                // The tooltip is cancelled when the full text fits. For example, text 120 wide in
                // a 150-wide block shows no tooltip, and equal widths also suppress it.
                if (!(formattedText.Width > control.ActualWidth))
                {
                    e.Handled = true;
                }



            }
            catch (Exception Ex)
            {

            }
        }


        /// <summary>
        /// RemoteControl button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            windowResult = true;
            this.Close();
        }

        /// <summary>
        /// RemotePresentation button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRemotePresentation_Click(object sender, RoutedEventArgs e)
        {
            windowResult = false;
            this.Close();
        }

        /// <summary>
        /// This method used to close the FavoritiesContactPopup 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.windowResult = null;
            this.Close();
        }
    }
}
