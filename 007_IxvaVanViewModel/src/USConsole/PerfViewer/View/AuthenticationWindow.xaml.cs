using IxvaVan.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace IxvaVan.View
{
    public partial class AuthenticationWindow : Window
    {
        private AuthenticationViewModel viewModel;

        public AuthenticationWindow()
        {
            InitializeComponent();
            DataContextChanged += AuthenticationWindow_DataContextChanged;
        }

        private void AuthenticationWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.CloseRequested -= ViewModel_CloseRequested;
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
            viewModel = DataContext as AuthenticationViewModel;
            if (viewModel != null)
            {
                viewModel.CloseRequested += ViewModel_CloseRequested;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                setFocus();
            }
        }

        private void ViewModel_CloseRequested()
        {
            Dispatcher.BeginInvoke(new System.Action(() => { if (IsVisible) Close(); }));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPersonalKeyFocus" || e.PropertyName == "IsUserNameFocus")
                Dispatcher.BeginInvoke(new System.Action(setFocus));
        }

        private void setFocus()
        {
            if (viewModel.IsPersonalKeyFocus)
                PersonalKey.Focus();
            else if (viewModel.IsUserNameFocus)
                UserName.Focus();
        }

        private void PersonalKey_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.Model != null)
                viewModel.Model.PersonalKey = PersonalKey.Password;
        }

        private void WindowsPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.Model != null)
                viewModel.Model.Password = WindowsPassword.Password;
        }
    }
}
