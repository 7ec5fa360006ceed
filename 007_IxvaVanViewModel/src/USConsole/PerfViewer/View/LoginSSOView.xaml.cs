using IxvaVan.ViewModel;
using System.Windows.Controls;

namespace IxvaVan.View
{
    public partial class LoginSSOView : UserControl
    {
        public LoginSSOView()
        {
            InitializeComponent();
        }

        private void EmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = DataContext as LoginBaseViewModel;
            if (viewModel != null && EmailAddress.IsKeyboardFocused)
                viewModel.EmailAddressChangeCommand?.Execute(EmailAddress.Text);
        }
    }
}
