using IxvaVan.Common;

namespace IxvaVan.Wrapper
{
    /// <summary>
    /// Data handed from a login view to the two-step verification views.
    /// </summary>
    public class LoginTwoStepWrapper : PropertyChangeBase
    {
        private string passCode;

        public string EmailAddress { get; set; }

        public string EmailAddressMasked { get; set; }

        public string Password { get; set; }

        public string AppPassword { get; set; }

        public bool IsMobile { get; set; }

        public bool IsGoogle { get; set; }

        public string MobileNoMasked { get; set; }

        public string PassCode
        {
            get { return passCode; }
            set { passCode = value; OnPropertyChanged("PassCode"); }
        }
    }
}
