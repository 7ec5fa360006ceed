// The multiple-transfer queue of the window: a selection to send or receive
// (MultipleSelectedJson), its row in the queue list (ProgressBarViewModel), and the queue itself (MultipleTransferQue):
// EnqueMessage hands a new selection to ReadTransferMessages; a selection that finds no free channel waits in the wait queue
// (AddMessage) until a transfer ends (ReleaseMessage) or the user cancels it (RemoveMessage).
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ObbeZa
{
    public class MultipleSelectedJson
    {
        // "v2h" (viewer to host) or "h2v" (host to viewer)
        public string TransferType { get; set; }
        public int tansferindex { get; set; }
        public List<FolderItem> SelectedInputList { get; set; } = new List<FolderItem>();
        public string LeftPath { get; set; }
        public string RightPath { get; set; }
        public bool DragnDrop { get; set; }
    }

    public class ProgressBarViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private int _transferIndex, _channelNumber, _numberOfSelectedItems, _progressBarValue;
        private string _displayName, _transferType, _localPath, _remotePath, _filePath, _status, _cancelToolTip = "Cancel", _displayError, _color = "#1e90ff";
        private bool _isSingleFolder, _isGoingOn, _isCompleted, _isError;
        private Visibility _showProgressText = Visibility.Visible;

        public int TransferIndex { get { return _transferIndex; } set { Set(ref _transferIndex, value, "TransferIndex"); } }
        public int ChannelNumber { get { return _channelNumber; } set { Set(ref _channelNumber, value, "ChannelNumber"); } }
        public int NumberOfSelectedItems { get { return _numberOfSelectedItems; } set { Set(ref _numberOfSelectedItems, value, "NumberOfSelectedItems"); } }
        public int ProgressBarValue { get { return _progressBarValue; } set { Set(ref _progressBarValue, value, "ProgressBarValue"); } }
        public string DisplayName { get { return _displayName; } set { Set(ref _displayName, value, "DisplayName"); } }
        public string TransferType { get { return _transferType; } set { Set(ref _transferType, value, "TransferType"); } }
        public string LocalPath { get { return _localPath; } set { Set(ref _localPath, value, "LocalPath"); } }
        public string RemotePath { get { return _remotePath; } set { Set(ref _remotePath, value, "RemotePath"); } }
        public string ProgressBarDisplayFilePath { get { return _filePath; } set { Set(ref _filePath, value, "ProgressBarDisplayFilePath"); } }
        public string ProgressBarDisplayStatus { get { return _status; } set { Set(ref _status, value, "ProgressBarDisplayStatus"); } }
        public string ProgressBarCancelToolTip { get { return _cancelToolTip; } set { Set(ref _cancelToolTip, value, "ProgressBarCancelToolTip"); } }
        public string DisplayError { get { return _displayError; } set { Set(ref _displayError, value, "DisplayError"); } }
        public string ProgressBarDisplayColor { get { return _color; } set { Set(ref _color, value, "ProgressBarDisplayColor"); } }
        public bool IsSingleSelectedItemFolder { get { return _isSingleFolder; } set { Set(ref _isSingleFolder, value, "IsSingleSelectedItemFolder"); } }
        public bool IsTransferGoingOn { get { return _isGoingOn; } set { Set(ref _isGoingOn, value, "IsTransferGoingOn"); } }
        public bool IsTransferCompleted { get { return _isCompleted; } set { Set(ref _isCompleted, value, "IsTransferCompleted"); } }
        public bool IsError { get { return _isError; } set { Set(ref _isError, value, "IsError"); } }
        public Visibility ShowProgressText { get { return _showProgressText; } set { Set(ref _showProgressText, value, "ShowProgressText"); } }
    }

    public class MultipleTransferQue
    {
        private static readonly MultipleTransferQue _instance = new MultipleTransferQue();
        public static MultipleTransferQue GetInstance { get { return _instance; } }

        private readonly Queue<MultipleSelectedJson> messages = new Queue<MultipleSelectedJson>();
        private readonly List<MultipleSelectedJson> waitMessages = new List<MultipleSelectedJson>();

        // Signalled once per new selection (ReadTransferMessages) and once per freed channel (ReadTransferWaitMessages).
        public Semaphore multipletransfermsgssemaphore = new Semaphore(0, int.MaxValue);
        public Semaphore multipletransfermsgswaitsemaphore = new Semaphore(0, int.MaxValue);

        public void EnqueMessage(MultipleSelectedJson msg)
        {
            lock (messages)
                messages.Enqueue(msg);
            multipletransfermsgssemaphore.Release();
        }

        public MultipleSelectedJson DequeMessage()
        {
            lock (messages)
                return messages.Count > 0 ? messages.Dequeue() : null;
        }

        public bool IsQueContainsMsgs()
        {
            lock (messages)
                return messages.Count > 0;
        }

        public void AddMessage(MultipleSelectedJson msg)
        {
            lock (waitMessages)
                waitMessages.Add(msg);
        }

        public MultipleSelectedJson DequeWaitMessage()
        {
            lock (waitMessages)
            {
                if (waitMessages.Count == 0)
                    return null;
                MultipleSelectedJson msg = waitMessages[0];
                waitMessages.RemoveAt(0);
                return msg;
            }
        }

        public bool IsWaitQueContainsMsgs()
        {
            lock (waitMessages)
                return waitMessages.Count > 0;
        }

        public void RemoveMessage(int transferIndex)
        {
            lock (waitMessages)
                waitMessages.RemoveAll(x => x.tansferindex == transferIndex);
        }

        // A transfer ended: let the wait-queue reader try its next selection.
        public void ReleaseMessage()
        {
            multipletransfermsgswaitsemaphore.Release();
        }
    }
}
