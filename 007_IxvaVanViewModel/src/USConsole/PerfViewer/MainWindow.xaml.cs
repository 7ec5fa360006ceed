using IxvaVan.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace IxvaVan
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the closing to the view model, which cancels it and asks for confirmation while sessions are open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null && viewModel.WindowClosing != null)
            {
                viewModel.WindowClosing.Execute(e);
            }
        }
    }
}
