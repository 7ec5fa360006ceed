using IxvaVan.Common;
using ObriTo.Model;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// E-mail address, password and remember-me of the login view.
    /// </summary>
    public class LoginWrapper : PropertyChangeBase
    {
        private string emailAddress;
        private string password;
        private bool isRememberMe = true;

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; OnPropertyChanged("EmailAddress"); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged("Password"); }
        }

        public bool IsRememberMe
        {
            get { return isRememberMe; }
            set { isRememberMe = value; OnPropertyChanged("IsRememberMe"); }
        }

        public string ErrorMessage { get; set; }

        public bool IsValid()
        {
            ErrorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(EmailAddress))
            {
                ErrorMessage = ResourceLoader.Instance.LoadString("EmailAddressBlank");
            }
            else if (string.IsNullOrEmpty(Password))
            {
                ErrorMessage = ResourceLoader.Instance.LoadString("EnterCredentials");
            }
            return string.IsNullOrEmpty(ErrorMessage);
        }

        public LoginInput GetModel()
        {
            return new LoginInput
            {
                UserName = EmailAddress.Trim(),
                Password = Password
            };
        }
    }
}
