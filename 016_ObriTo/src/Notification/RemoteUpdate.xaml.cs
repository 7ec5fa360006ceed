/*
 * Shows a topmost popup window whose description either comes from the caller or announces a
 * Wake-on-LAN start, and places it in columns at the bottom-right of the work area. Every public
 * constructor except the empty one ends in the private title constructor, which loads the XAML and
 * hooks the main window's Closing event before any text is written. Show positions the window
 * through AdjustWindows and subscribes NotificationWindowClosed, which slides the remaining popups
 * down when one closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Drawing;
using ObriTo;

namespace Notification
{
    /// <summary>
    /// Interaction logic for RemoteUpdate.xaml
    /// </summary>
    public partial class RemoteUpdate : Window
    {
        /// <summary>
        /// The stacking loops in AdjustWindows, NotificationWindowClosed and WindowsExistToTheRight
        /// act only on open windows whose runtime type name equals ToastPopUp_New's name, and they
        /// skip this instance by reference.
        /// </summary>
        private readonly string name = typeof(ToastPopUp_New).Name;
        private string title;
        /// <summary>
        /// Taken by AdjustWindows so that two position recalculations on the same instance cannot
        /// interleave.
        /// </summary>
        private volatile object lockObject = new object();

        public RemoteUpdate(string title, string text, ObriTo.NotificationType notificationType, bool bCustomMessage = false)
            : this(title, notificationType)
        {
        }

        public RemoteUpdate()
        {

        }

        /// <summary>
        /// A call with no arguments resolves to the empty constructor instead, because C# prefers
        /// the overload that needs no default arguments.
        /// </summary>
        public RemoteUpdate(string title = "RemoteUpdateNotification", bool wol = false, string hostDesc = "")
            : this(title)
        {
            // When wol is false, the description keeps its XAML text. For example, hostDesc
            // "Lab-PC" yields "Initiated Wake-on-LAN for Lab-PC. This may take some time.", while
            // a null or empty hostDesc drops the "for ..." part.
            if (wol)
            {
                if (string.IsNullOrEmpty(hostDesc))
                    TextBoxShortDescription.Text = "Initiated Wake-on-LAN. This may take some time.";
                else
                    TextBoxShortDescription.Text = "Initiated Wake-on-LAN for " + hostDesc + ". This may take some time.";
            }
        }
        public RemoteUpdate(string title, string text, string hyperlinkText, ObriTo.NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, text, notificationType, false)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        public RemoteUpdate(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public RemoteUpdate(string title, List<Inline> textInlines, string hyperlinkText, ObriTo.NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null)
            : this(title, notificationType)
        {
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }
        public RemoteUpdate(string title, string text, string hyperlinkText, Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public RemoteUpdate(string title, string text, ImageSource imageSource)
            : this(title)
        {
            TextBoxShortDescription.Text = text;
        }

        public RemoteUpdate(string title, string text, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null)
            : this(title)
        {
            TextBoxShortDescription.Text = text;
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// This only validates. Information, Warning and Error pass through unchanged, and any
        /// other value, such as a cast integer, throws ArgumentOutOfRangeException after the
        /// chained constructor has already initialized the window.
        /// </summary>
        private RemoteUpdate(string title, ObriTo.NotificationType notificationType)
            : this(title)
        {
            switch (notificationType)
            {
                case ObriTo.NotificationType.Information: break;
                case ObriTo.NotificationType.Warning: break;
                case ObriTo.NotificationType.Error: break;
                default: throw new ArgumentOutOfRangeException("notificationType");
            }
        }

        /// <summary>
        /// InitializeComponent must run first because every other constructor then writes to
        /// TextBoxShortDescription. Application.Current.MainWindow must be non-null here, or the
        /// Closing subscription throws NullReferenceException.
        /// </summary>
        private RemoteUpdate(string title)
        {
            this.InitializeComponent();

            Application.Current.MainWindow.Closing += MainWindowClosing;
            this.title = title;
        }

        #region Properties
        /// <summary>
        /// This hides Window.BorderBrush and forwards to the borderBackground element, so a
        /// reference typed as Window still reaches the window's own brush.
        /// </summary>
        public System.Windows.Media.Brush BorderBrush
        {
            get { return this.borderBackground.BorderBrush; }
            set { this.borderBackground.BorderBrush = value; }
        }

        public System.Windows.Media.Brush Background
        {
            get { return this.borderBackground.Background; }
            set { this.borderBackground.Background = value; }
        }

        #endregion
        #region Public Methods

        public object HyperlinkObjectForRaisedEvent { get; set; }
        public event EventHandler<EventArgs> ClosedByUser;

        /// <summary>
        /// Only calls made through a RemoteUpdate reference reach this hiding method. The focused
        /// element is captured before the popup appears so that keyboard focus can be handed back
        /// afterwards.
        /// </summary>
        public new void Show()
        {
            IInputElement focusedElement = Keyboard.FocusedElement;

            Topmost = true;
            base.Show();
            Owner = null;
            // The handler is added on every call, so calling Show twice makes
            // NotificationWindowClosed run twice on close.
            Closed += NotificationWindowClosed;

            // This runs after base.Show because AdjustWindows reads ActualWidth and ActualHeight,
            // which stay zero until the window is laid out.
            AdjustWindows();

            if (focusedElement != null)
            {
                focusedElement.Focusable = true;
                Keyboard.Focus(focusedElement);
            }
        }

        public new void ShowDialog()
        {
            throw new NotImplementedException("ShowDialog() is not supported.  Use Show() instead.");
        }

        #endregion
        #region Protected Methods
        protected virtual void OnClosedByUser(EventArgs e)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null invocation.
            var closedByUser = ClosedByUser;
            if (closedByUser != null)
                closedByUser(this, e);
        }

        #endregion
        #region Event Handlers
        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A popup under the pointer when the animation ends stays open until another path, such as
        /// ImageMouseUp, closes it.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!this.IsMouseOver)
            {
                Close();
            }
        }

        private void ImageMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnClosedByUser(new EventArgs());
            Close();
        }

        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Every other matching popup in the same column (equal Left) and higher up (smaller Top)
        /// drops by this window's height. For example, with a 1920-wide work area and 300-wide
        /// popups, the rightmost column is at 1590; closing a 100-high popup at Left 1290 moves the
        /// popup above it down by 100 and, since 1290 is not 1590, right by 300 to 1590.
        /// </summary>
        private void NotificationWindowClosed(object sender, EventArgs e)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if ((window.GetType().Name.Equals(name)) && (window != this))
                {
                    if ((window.Top < this.Top) && (window.Left == this.Left))
                    {
                        window.Top += this.ActualHeight;
                        if (!WindowsExistToTheRight(this.Left))
                        {
                            window.Left += this.ActualWidth;
                        }
                    }
                }
            }

            // This recomputes the closed window's own Left and Top, and along the way sets Topmost
            // on every remaining matching popup.
            AdjustWindows();
        }

        /// <summary>
        /// Returns true when left equals the rightmost column position (work-area width minus this
        /// window's width minus 30) and at least one other matching window is open; the other
        /// windows' positions are not read.
        /// </summary>
        private bool WindowsExistToTheRight(double left)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if ((window.GetType().Name.Equals(name)) && (window != this))
                {
                    if (left == System.Windows.SystemParameters.WorkArea.Width - this.ActualWidth - 30)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Starts at the bottom-right slot and raises top by each same-column popup's height. When
        /// top falls below zero, it moves one popup width left and restarts from the primary
        /// screen's working-area bottom. For example, with a 1920x1040 work area, a 300x100 popup
        /// and two popups already at Left 1590, the result is Left 1590 and Top 940-200 = 740.
        /// </summary>
        private void AdjustWindows()
        {
            lock (this.lockObject)
            {
                Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                Left = System.Windows.SystemParameters.WorkArea.Width - this.ActualWidth - 30;
                double top = System.Windows.SystemParameters.WorkArea.Height - this.ActualHeight;
                foreach (Window window in Application.Current.Windows)
                {
                    if ((window.GetType().Name.Equals(name)) && (window != this))
                    {
                        window.Topmost = true;
                        if (Left == window.Left)
                        {
                            top -= window.ActualHeight;
                        }

                        // This is tested after every matching window, and windows listed later are
                        // compared against the shifted Left, so the result depends on the order of
                        // Application.Current.Windows.
                        if (top < 0)
                        {
                            Left -= this.ActualWidth;
                            top = workingArea.Bottom - this.ActualHeight;
                        }
                    }
                }

                Top = top;
            }
        }

        private void SetHyperLinkButton(string hyperlinkText)
        {
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // CloseConnectionEvent must be assigned before this button is clicked, since it is
            // invoked without a null check, and the clicked element is passed on as sender.
            CloseConnectionEvent.Invoke(sender, e);
        }

        public EventHandler CloseConnectionEvent;

        /// <summary>
        /// Mouse.OverrideCursor is application-wide. Both handlers leave it alone while this
        /// window's Cursor is Wait, and MouseLeave sets it to Arrow rather than clearing it.
        /// </summary>
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(this.Cursor!= System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
