using System.Windows.Controls;

namespace IxvaVan.View
{
    public partial class LoginTwoStepVerificationView : UserControl
    {
        public LoginTwoStepVerificationView()
        {
            InitializeComponent();
        }
    }
}
