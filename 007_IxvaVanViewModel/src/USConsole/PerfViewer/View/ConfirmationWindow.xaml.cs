using System.Windows;

namespace IxvaVan.View
{
    public partial class ConfirmationWindow : Window
    {
        public ConfirmationWindow()
        {
            InitializeComponent();
        }
    }
}
