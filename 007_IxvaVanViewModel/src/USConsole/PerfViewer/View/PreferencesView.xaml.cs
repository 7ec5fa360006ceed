using IxvaVan.ViewModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxvaVan.View
{
    public partial class PreferencesView : UserControl
    {
        public PreferencesView()
        {
            InitializeComponent();
        }

        private void InactivityTimeout_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var viewModel = DataContext as PreferencesViewModel;
            viewModel?.InactivityTimeoutChangedCommand?.Execute(InactivityTimeout.Value);
        }
    }
}
