using IxvaVan.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxvaVan.View
{
    public partial class MachineDisplayView : UserControl
    {
        public MachineDisplayView()
        {
            InitializeComponent();
        }

        private void TopGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            var viewModel = DataContext as MachineDisplayViewModel;
            if (viewModel != null && viewModel.Groups != null)
                viewModel.TopGridMouseEnterCommand?.Execute(null);
        }
    }
}
