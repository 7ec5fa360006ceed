using System.Windows;

namespace ObriTo
{
    /// <summary>Confirms cancelling a scheduled session; DialogResult is true on Yes.</summary>
    public partial class CancelSchedulePopup : Window
    {
        public CancelSchedulePopup()
        {
            InitializeComponent();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
