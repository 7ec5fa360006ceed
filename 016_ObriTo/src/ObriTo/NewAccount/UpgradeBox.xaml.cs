using System.Windows;

namespace ObriTo
{
    /// <summary>Shown when the account may not start a session (expired trial or subscription): opens the upgrade page.</summary>
    public partial class UpgradeBox : Window
    {
        private IxvaVan objIxvaVan;

        public UpgradeBox(IxvaVan obj)
        {
            InitializeComponent();
            objIxvaVan = obj;
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            IxvaVan.CallUpgradeURL();
            Close();
        }
    }
}
