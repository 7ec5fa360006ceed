using IxvaVan.Common;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// Credentials for a host: personal key or Windows user name and password, and remember-me.
    /// </summary>
    public class LoginCredentialWrapper : PropertyChangeBase
    {
        private string personalKey;
        private string userName;
        private string password;
        private bool isRememberme;
        private bool windowsAuthExpanded;

        public string MachineId { get; set; }

        public bool IsRememberme
        {
            get { return isRememberme; }
            set { isRememberme = value; OnPropertyChanged("IsRememberme"); }
        }

        public string PersonalKey
        {
            get { return personalKey; }
            set { personalKey = value; OnPropertyChanged("PersonalKey"); }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged("Password"); }
        }

        public string PersonalKeyEncrypted { get; set; }

        public string PersonalKeyEncryptedV2 { get; set; }

        public string UserNameEncrypted { get; set; }

        public string PasswordEncrypted { get; set; }

        public bool IsPersonalKeyAuthRequired { get; set; }

        public bool IsWindowsAuthRequired { get; set; }

        public bool WindowsAuthExpanded
        {
            get { return windowsAuthExpanded; }
            set { windowsAuthExpanded = value; OnPropertyChanged("WindowsAuthExpanded"); }
        }
    }
}
