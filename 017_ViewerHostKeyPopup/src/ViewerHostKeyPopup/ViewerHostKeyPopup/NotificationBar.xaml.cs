using System;
using System.Windows;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// The bar shown at the top of the screen while a remote command (RemoteCommand) or a remote file transfer
    /// (RemoteFileTransfer) runs on this computer for the host App.HostDesc.
    /// </summary>
    public partial class NotificationBar : Window
    {
        public int FilesSent { get; set; }
        public int FilesReceived { get; set; }

        public NotificationBar()
        {
            InitializeComponent();
            DataContext = this;
            HostNameText.Text = App.HostDesc;
            if (App.cmdvalue == "RemoteFileTransfer")
            {
                CommandText.Visibility = Visibility.Collapsed;
                FileTransferText.Visibility = Visibility.Visible;
            }
            Left = (SystemParameters.WorkArea.Width - Width) / 2;
            Top = SystemParameters.WorkArea.Top;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
    }
}
