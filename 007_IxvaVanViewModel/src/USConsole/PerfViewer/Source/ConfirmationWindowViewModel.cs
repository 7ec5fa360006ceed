using System;

namespace IxvaVan.ViewModel
{
    public class ConfirmationWindowViewModel : Common.BaseViewModel
    {
        /// <summary>
        /// UI Close Call
        /// </summary>
        public Common.DelegateCommand CloseCommand { get; set; }
        /// <summary>
        /// UI Yes Call
        /// </summary>
        public Common.DelegateCommand YesCommand { get; set; }
        /// <summary>
        /// UI Title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// UI Message
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Action to do on Yes Click
        /// </summary>
        public Action YesAction { get; set; }
        /// <summary>
        /// Visibility of Yes button
        /// </summary>
        public bool IsYesButtonVisible { get; set; }
        /// <summary>
        /// Visibility of Cancel button
        /// </summary>
        public bool IsCancelButtonVisible { get; set; }
        /// <summary>
        /// Label of the proceed button
        /// </summary>
        public string ProceedButtonLabel { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ConfirmationWindowViewModel()
        {

        }
        /// <summary>
        /// Only this constructor creates CloseCommand and YesCommand; the other two constructors
        /// leave both commands null. An empty or whitespace yesokText falls back to the localized
        /// "Yes" label.
        /// </summary>
        public ConfirmationWindowViewModel(string title, string message, Action OnYesClicked, bool isYesButtonVisible, bool isCancelButtonVisible, string yesokText)
        {
            RegisterEvents(true);
            Title = title;
            Message = message;
            YesAction = OnYesClicked;
            IsYesButtonVisible = isYesButtonVisible;
            IsCancelButtonVisible = isCancelButtonVisible;
            ProceedButtonLabel = string.IsNullOrWhiteSpace(yesokText) ? ResourceLoader.Instance.LoadString("Yes") : yesokText;
        }
        public ConfirmationWindowViewModel(string title)
        {
            this.Title = title;
        }


        public override void RegisterEvents(bool isRegister)
        {
            if (isRegister)
            {
                CloseCommand = new Common.DelegateCommand(x => this.OnClosed(x));
                YesCommand = new Common.DelegateCommand(x => this.OnYesClicked(x));
            }
            else
            {
                CloseCommand = null;
                YesCommand = null;
            }
        }

        public virtual void OnClosed(object param)
        {
            ((System.Windows.Window)param).Close();
        }
        /// <summary>
        /// The window is closed before YesAction runs, so the action always executes after the
        /// dialog is gone. The command parameter must be the Window itself, or the cast throws.
        /// </summary>
        public virtual void OnYesClicked(object param)
        {
            ((System.Windows.Window)param).Close();
            if (YesAction != null)
                this.YesAction();
        }
    }
}
