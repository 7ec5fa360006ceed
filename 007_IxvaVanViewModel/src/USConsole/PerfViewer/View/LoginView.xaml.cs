using IxvaVan.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace IxvaVan.View
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var viewModel = DataContext as LoginViewModel;
                if (viewModel != null && viewModel.Model != null)
                {
                    Password.Password = viewModel.Model.Password ?? string.Empty;
                    // the shown-password text box edits the model: keep the password box in step
                    viewModel.Model.PropertyChanged += (m, p) =>
                    {
                        if (p.PropertyName == "Password" && Password.Password != (viewModel.Model.Password ?? string.Empty))
                            Password.Password = viewModel.Model.Password ?? string.Empty;
                    };
                }
            };
        }

        private void EmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = DataContext as LoginBaseViewModel;
            if (viewModel != null && EmailAddress.IsKeyboardFocused)
                viewModel.EmailAddressChangeCommand?.Execute(EmailAddress.Text);
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LoginViewModel;
            if (viewModel != null && viewModel.Model != null)
                viewModel.Model.Password = Password.Password;
        }
    }
}
