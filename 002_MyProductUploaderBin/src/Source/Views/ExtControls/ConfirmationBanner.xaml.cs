/*
 * Shows a notice window telling the user that a screenshot was saved, with its file name in bold.
 * Once loaded, the window moves to the bottom-right corner of the work area, and a left mouse
 * click closes it.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace LordeFen
{
    /// <summary>
    /// Interaction logic for ConfirmationBanner.xaml
    /// </summary>
    public partial class ConfirmationBanner : Window
    {
        public ConfirmationBanner(string strFilePath)
        {
            this.InitializeComponent();
            //Extract picture name from path
            string strPicName = string.Empty;

            try
            {
                // Takes the text after the last backslash. With no backslash, LastIndexOf gives
                // -1, so the whole string is kept. A null path throws, is caught, and leaves the
                // name empty.
                strPicName = strFilePath.Substring(strFilePath.LastIndexOf("\\") + 1);
            }
            catch (Exception) { }

            TextBoxShortDescription.Text = "Screenshot " + strPicName + " is saved on desktop. You can also access it from web under Remote Session Logs.";
            // The plain text is replaced by three runs so that only the quoted name is bold.
            TextBoxShortDescription.Inlines.Clear();
            TextBoxShortDescription.Inlines.Add(new Run("Screenshot "));
            TextBoxShortDescription.Inlines.Add(new Run("\"" + strPicName + "\"") { FontWeight = FontWeights.Bold });
            TextBoxShortDescription.Inlines.Add(new Run(" is saved on desktop. You can also access it from web under Remote Session Logs."));
        }

        /// <summary>
        /// Event raised when window is loaded
        /// </summary>
        /// <param name="sender">Represent source of event sender</param>
        /// <param name="e">Represent event arguments</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A positioning error is logged instead of leaving the Loaded handler.
            try
            {
                DisplayAtRightCornerBottom();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception in Window_Loaded " + ex.ToString());
            }
        }

        private void DisplayAtRightCornerBottom()
        {
            // Subtracts the window size from the work area size: a 1920-wide area and a 400-wide
            // window give Left 1520.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height - this.Height;
        }
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Ex @ Closing window " + ex.ToString());
            }
        }

    }
}
