// using RPCFTViewer.RecentFileTracker;
using System.Windows;


namespace ObbeZa
{
    /// <summary>
    /// Declares no members, so it carries no state or behaviour.
    /// </summary>
    class FileOperationForTransfer
    {
    }
}
