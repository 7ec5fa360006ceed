namespace ZalleRix
{
    // Members the 015 FileTransferEngine reads under its own names.
    public partial class MainWindow
    {
        public static int JALVERA_FT_H_OSTYPE
        {
            get { return RPC_FT_H_OSTYPE; }
            set { RPC_FT_H_OSTYPE = value; }
        }

        public long TotalBackupFileCount;
    }
}
