using System;
using System.Threading;

namespace IxvaVan.Common
{
    /// <summary>
    /// Base of every view model: property change, redirection to another view, wait/error state and cancellation of its calls.
    /// </summary>
    public class BaseViewModel : PropertyChangeBase, IDisposable
    {
        private CancellationTokenSource cancellationSource = new CancellationTokenSource();
        private string errorMessage;
        private bool showWaitStatus;

        public Delegates.RedirectUIDelegate RedirectUIDelegate { get; set; }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public bool ShowWaitStatus
        {
            get { return showWaitStatus; }
            set
            {
                showWaitStatus = value;
                OnPropertyChanged("ShowWaitStatus");
            }
        }

        public virtual void RegisterEvents(bool isRegister)
        {
        }

        public void CallRedirectUI(ViewType viewType, object wrapper = null)
        {
            RedirectUIDelegate?.Invoke(new object[] { viewType, wrapper });
        }

        public CancellationToken GetCancellationToken()
        {
            return cancellationSource.Token;
        }

        public virtual void Dispose()
        {
            cancellationSource.Cancel();
            RegisterEvents(false);
        }
    }
}
