using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Ink;
using System.IO.MemoryMappedFiles;
using System.Drawing.Imaging;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Interop;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Windows.Media.Color;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for ToastPopUp_New.xaml
    /// </summary>
    public partial class ToastPopUp_New:Window
    {
        private readonly string name = typeof(ToastPopUp_New).Name;
        /// <summary>
        /// Left edge of the expanded window: the work area's right edge minus the window width.
        /// CollapsedLeft is derived from it as this value plus 300.
        /// </summary>
        double workleftArea;
        /// <summary>
        /// Threshold for AdjustWindow. A Left at or below this value (and above Screenleft) counts
        /// as collapsed, so the next toggle expands the window. While the window is collapsed it
        /// equals the collapsed Left itself.
        /// </summary>
        double CollapsedLeft;
        /// <summary>
        /// Expanded Left for the current work area. AdjustWindow collapses any window whose Left is
        /// at or left of this value.
        /// </summary>
        double Screenleft;
        double ScreenTop;
        string title;
        /// <summary>
        /// True while the host drawing toolbar is open. It picks which of the two toolbar icons is
        /// shown when the window expands again.
        /// </summary>
        bool ShowHostWhiteBoardToolbar = false;
        /// <summary>
        /// Set once the whiteboard window has been shown, so Whiteboard.Show is called at most
        /// once. Later steps only toggle its InkCanvas visibility.
        /// </summary>
        bool ShowCanvas;
        /// <summary>
        /// Separate window holding the InkCanvas that all drawing, erasing, clearing and visibility
        /// changes in this class act on.
        /// </summary>
        WhiteboardCanvas Whiteboard = new WhiteboardCanvas();

        /*Whiteboard Settings*/
        private List<SolidColorBrush> solidColorList = new List<SolidColorBrush>
              {
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0000"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7D00"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFF00"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#7DFF00"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF00"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#00FF7D"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFF"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#007DFF"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#0000FF"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#7D00FF"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FF00FF"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FF007D"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#000000"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#555555"),
                    (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF")
              };
        /// <summary>
        /// Pen sizes offered in SizeList. Of the three fields, the code here reads only value,
        /// which becomes both the width and the height of the ink stroke: picking the third entry
        /// gives a 6 by 6 pen.
        /// </summary>
        private List<SizeItem> sizeItemList = new List<SizeItem>
              {
                    new SizeItem {diameter=3, margin=10, value=2},
                    new SizeItem {diameter=5, margin=9, value=4},
                    new SizeItem {diameter=8, margin=8, value=6},
                    new SizeItem {diameter=10, margin=7, value=8},
                    new SizeItem {diameter=12, margin=6, value=10},
                    new SizeItem {diameter=13, margin=5, value=12},
              };
        /// <summary>
        /// Eraser sizes offered in EraserSizeList. Only value is read here; it becomes both axes of
        /// the elliptical eraser, so the last entry erases with a 30 by 30 ellipse.
        /// </summary>
        private List<SizeItem> eraserSizeItemList = new List<SizeItem>
              {
                    new SizeItem {diameter=3, margin=10, value=5},
                    new SizeItem {diameter=5, margin=9, value=10},
                    new SizeItem {diameter=8, margin=8, value=15},
                    new SizeItem {diameter=10, margin=7, value=20},
                    new SizeItem {diameter=12, margin=6, value=25},
                    new SizeItem {diameter=13, margin=5, value=30},
              };
        private IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Its Jsonpath result is the file the remote-command listener reads after each signal.
        /// </summary>
        private IniFile json = new IniFile("RPCWhiteboard.txt");

        private volatile object lockObject = new object();
        private Thread whiteBoardToolThread;
        private string WhiteBoardToolEvent = string.Empty;
        private string cursor = string.Empty;
        /// <summary>
        /// Tool name last chosen on the toolbar ("Cursor", "Pen" or "Eraser"), or empty if none has
        /// been chosen. HideToggleButton_Checked reads it to restore that tool.
        /// </summary>
        private string toolSelected = string.Empty;
        /// <summary>
        /// Raised by the close-connection button with that button's own sender and event arguments.
        /// The owner of the window supplies the handler.
        /// </summary>
        public EventHandler CloseConnectionEvent;

        public event EventHandler<System.EventArgs> ClosedByUser;

        /// <summary>
        /// Caller-supplied object stored by the hyperlink constructors. This class only keeps it.
        /// </summary>
        public object HyperlinkObjectForRaisedEvent { get; set; }

        private void SetHyperLinkButton(string hyperlinkText)
        {
        }

        public ToastPopUp_New()
        {
            // Places the window in the bottom-right corner of the current work area. This
            // constructor does not load the XAML layout and does not set workleftArea, so
            // CollapsedLeft starts at 300 here.
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);
        }
        /// <summary>
        /// Remote-access notice. Chains through the notification-type constructor, which loads the
        /// layout and rejects unknown notification types.
        /// </summary>
        public ToastPopUp_New(string title, string text, NotificationType notificationType, bool bCustomMessage = false) :
            this(title, notificationType)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            // Custom messages show the text unchanged in a 300-wide grid with no sidebar and no
            // close-connection button, and centre the text vertically.
            if (bCustomMessage)
            {
                TextBoxShortDescription.Text = text;
                CloseConnectionBtn.Visibility = System.Windows.Visibility.Collapsed;
                TextBoxShortDescription.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                Sidebar.Visibility = System.Windows.Visibility.Collapsed; 
                MainGrid.Width = 300;
                TextBoxShortDescription.Margin = new System.Windows.Thickness(15, 10, 0, 38);
            }
            else
            {
                // Long names are shortened to 13 characters: a 15-character name keeps its first
                // 11 characters and gets "..", so the finished sentence stays short.
                if (text.Length > 13)
                {
                    
                    text = text.Substring(0, 11) + "..";
                }
                // This marker value is replaced by a fixed remote-access sentence instead of being
                // quoted as a name. It is checked after truncation, which does not affect it
                // because it is shorter than 14 characters.
                if (text.Trim().Equals("@RPCWeb"))
                {
                    TextBoxShortDescription.Text = "Your computer is being remotely accessed via HelpDesk Viewer Lite";
                }
                else
                {
                    TextBoxShortDescription.Text = "Your computer is remotely accessed by \"" + text +"\"";
                }
                    CloseConnectionBtn.Visibility = System.Windows.Visibility.Visible;
                Sidebar.Visibility = System.Windows.Visibility.Visible;
                TextBoxShortDescription.Margin = new System.Windows.Thickness(15, 10, 0,45);
            }
        }

        /// <summary>
        /// Adds the hyperlink object and label on top of the plain remote-access notice. The
        /// earlier constructor has already applied truncation and the sidebar settings.
        /// </summary>
        public ToastPopUp_New(string title, string text, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null) :
            this(title, text, notificationType)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Fills the text from caller-built inline runs, which are added after any existing
        /// inlines. The image argument is not used in this body.
        /// </summary>
        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null) :
            this(title)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            // Inlines.AddRange appends, so the runs follow any text the XAML already holds.
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
        }

        public ToastPopUp_New(string title, List<Inline> textInlines, string hyperlinkText, NotificationType notificationType, object hyperlinkObjectForRaisedEvent = null) :
            this(title, notificationType)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            TextBoxShortDescription.Inlines.AddRange(textInlines);
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Shows the text as given, with no truncation and no connection wording. The bitmap
        /// argument is not used in this body.
        /// </summary>
        public ToastPopUp_New(string title, string text, string hyperlinkText, System.Drawing.Bitmap imageSource, object hyperlinkObjectForRaisedEvent = null) :
            this(title)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            TextBoxShortDescription.Text = text;
            SetHyperLinkButton(hyperlinkText);
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;

        }

        /// <summary>
        /// Minimal notice: loads the layout via the title constructor and sets the text verbatim.
        /// </summary>
        public ToastPopUp_New(string title, string text, System.Windows.Media.ImageSource imageSource) : this(title)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea +(300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            TextBoxShortDescription.Text = text;
        }

        public ToastPopUp_New(string title, string text, string hyperlinkText, System.Windows.Media.ImageSource imageSource, object hyperlinkObjectForRaisedEvent = null) :
            this(title)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            TextBoxShortDescription.Text = text;
            HyperlinkObjectForRaisedEvent = hyperlinkObjectForRaisedEvent;
            SetHyperLinkButton(hyperlinkText);
        }

        /// <summary>
        /// Checks the notification type before any public constructor continues. The three known
        /// values need no extra setup; any other value throws ArgumentOutOfRangeException, so the
        /// window is never built.
        /// </summary>
        private ToastPopUp_New(string title, NotificationType notificationType) : this(title)
        {
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            switch (notificationType)
            {
                case NotificationType.Information:
                    break;

                case NotificationType.Warning:
                    break;

                case NotificationType.Error:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("notificationType");
            }
        }

        /// <summary>
        /// Base of most constructor chains. InitializeComponent must run first, because
        /// ListPopulater and every following line use controls that it creates.
        /// </summary>
        private ToastPopUp_New(string title)
        {
            this.InitializeComponent();
            this.ListPopulater();
            // Display changes re-anchor the window to the new work area through
            // SystemEvents_DisplaySettingsChanged.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            // Starts expanded at the bottom-right corner. With a 1920-wide work area and a
            // 350-wide window, Left and workleftArea become 1570 and CollapsedLeft becomes 1870.
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);

            // Hooks the application's main window Closing event. Application.Current.MainWindow
            // must already exist when this constructor runs.
            Application.Current.MainWindow.Closing += MainWindowClosing;
            this.title = title;
        }

        /// <summary>
        /// Recomputes Screenleft and the expanded position for the new work area, then calls
        /// AdjustWindow. Because Left now equals Screenleft, AdjustWindow takes its first branch,
        /// so a display change leaves the window collapsed at the right edge.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - this.Height;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);
            AdjustWindow();
            
        }

        /// <summary>
        /// Shows the window topmost without taking keyboard focus from whatever element had it,
        /// then resets the horizontal anchors to the expanded position.
        /// </summary>
        public void Show()
        {

            // Captured before base.Show, because showing a window can move keyboard focus. It is
            // restored below.
            IInputElement element = System.Windows.Input.Keyboard.FocusedElement;

            this.Topmost = true;

            base.Show();
            // Clearing Owner keeps the notice independent of any owner window, so it does not
            // minimise or close along with one.
            this.Owner = null;

            // Added on each call, so calling Show more than once attaches the handler more than
            // once.
            this.Closed += NotificationWindowClosed;

            if (element != null)
            {
                element.Focusable = true;
                System.Windows.Input.Keyboard.Focus(element);
            }
            GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
            LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
            LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workleftArea = workingArea.Right - this.Width;
            CollapsedLeft = workleftArea + (300);

            Screenleft = (System.Windows.SystemParameters.WorkArea.Right - this.Width);
            ScreenTop = (System.Windows.SystemParameters.WorkArea.Bottom - this.Height);
        }


        public void ShowDialog()
        {                       
        }

        protected virtual void OnClosedByUser(System.EventArgs e)
        {
            EventHandler<System.EventArgs> handler = this.ClosedByUser;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void ButtonViewClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the window when its animation ends, unless the pointer is over it. A user
        /// hovering over the notice keeps it open.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!this.IsMouseOver)
                this.Close();
        }
        /// <summary>
        /// Raises ClosedByUser before Close, so subscribers run while the window is still open and
        /// can tell a user dismissal from any other close.
        /// </summary>
        private void ImageMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.OnClosedByUser(new EventArgs());
            this.Close();
        }
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           
        }
        private void NotificationWindowClosed(object sender, System.EventArgs e)
        {
        }
        private void CloseIcon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void CloseIcon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the matching MouseLeave
            // handler has to set it back to the arrow.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void CloseIcon_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        private void CloseConnectionBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void CloseConnectionBtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void CloseConnectionBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseConnectionEvent.Invoke(sender, e);
        }

       

        /// <summary>
        /// Clicking the arrow or logo image toggles between the expanded and collapsed states.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AdjustWindow();
        }
        /// <summary>
        /// Toggles the window between expanded and collapsed by comparing Left with Screenleft and
        /// CollapsedLeft. With a 1920-wide work area and a 350-wide window, Screenleft is 1570. An
        /// expanded window at 1570 collapses to Left 1840, and CollapsedLeft becomes 1840. On the
        /// next call, 1840 is above 1570 and at most 1840, so the window expands back to 1570 and
        /// CollapsedLeft returns to 1870.
        /// </summary>
        private void AdjustWindow()
        {

            // At or left of the expanded position, including after a drag toward the middle of the
            // screen: collapse to a strip showing only the logo. The toolbar, borders and grids
            // are hidden.
            if (this.Left <= Screenleft)
            {
                System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                GreatetThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LogoSymbol.Visibility = System.Windows.Visibility.Visible;
                HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                ToastPopUpBorder.BorderThickness = new Thickness(0d);
                WhiteBoardGridBorder.BorderThickness = new Thickness(0d);
                MainGridBorder.Visibility = System.Windows.Visibility.Hidden;
                WhiteBoardGrid.Visibility = System.Windows.Visibility.Hidden;
                ToastTitlebarBorder.Visibility = System.Windows.Visibility.Hidden;
                // UpdateLayout applies the hidden content before the window is re-anchored to the
                // corner and pushed 270 right, leaving a narrow strip visible.
                this.UpdateLayout();
                this.Left = workingArea.Right - this.Width;
                this.Top = workingArea.Bottom - this.Height;
                // CollapsedLeft is set equal to the collapsed Left, so the next call sees Left <=
                // CollapsedLeft and expands.
                this.CollapsedLeft = this.Left = this.Left + (270);
            }
            else if(this.Left > Screenleft)
            {
                // Right of the expanded position but not past CollapsedLeft means the window is
                // collapsed: restore full content and put it back at the corner.
                if (this.Left <= CollapsedLeft)
                {
                    System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                    this.Left = workingArea.Right - this.Width;
                    this.Top = workingArea.Bottom - this.Height;
                    ToastPopUpBorder.BorderThickness = new Thickness(1d, 0d, 1d, 1d);
                    WhiteBoardGridBorder.BorderThickness = new Thickness(1d, 0d, 0d, 1d);
                    GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
                    this.UpdateLayout();
                    LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    MainGridBorder.Visibility = System.Windows.Visibility.Visible;
                    WhiteBoardGrid.Visibility = System.Windows.Visibility.Visible;
                    ToastTitlebarBorder.Visibility = System.Windows.Visibility.Visible;
                    // Restores whichever toolbar icon matches the toolbar's open state, so the
                    // pressed icon comes back if the toolbar was open.
                    if (!ShowHostWhiteBoardToolbar)
                    {
                        HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                    }
                    this.CollapsedLeft = workleftArea + (300);
                }
                else
                {
                    // Right of CollapsedLeft: collapse the same way as the first branch.
                    System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
                    GreatetThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                    LogoSymbol.Visibility = System.Windows.Visibility.Visible;
                    HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                    PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                    ToastPopUpBorder.BorderThickness = new Thickness(0d);
                    WhiteBoardGridBorder.BorderThickness = new Thickness(0d);
                    MainGridBorder.Visibility = System.Windows.Visibility.Hidden;
                    WhiteBoardGrid.Visibility = System.Windows.Visibility.Hidden;
                    ToastTitlebarBorder.Visibility = System.Windows.Visibility.Hidden;
                    this.UpdateLayout();
                    this.Left = workingArea.Right - this.Width;
                    this.Top = workingArea.Bottom - this.Height;
                    this.CollapsedLeft = this.Left = this.Left + (270);
                }
            }
            else if(this.CollapsedLeft<this.Left)
            {
                                        
                GreatetThanSymbol.Visibility = System.Windows.Visibility.Visible;
                this.UpdateLayout();
                LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
                this.CollapsedLeft = this.Left = this.Left + (270);
                GreatetThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LessThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LogoSymbol.Visibility = System.Windows.Visibility.Visible;
                HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                ToastPopUpBorder.BorderThickness = new Thickness(0d);
                WhiteBoardGridBorder.BorderThickness = new Thickness(0d);
                MainGridBorder.Visibility = System.Windows.Visibility.Hidden;
                WhiteBoardGrid.Visibility = System.Windows.Visibility.Hidden;
                ToastTitlebarBorder.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.Left -= (270);
                this.UpdateLayout();
                this.CollapsedLeft = workleftArea + (300);
                ToastPopUpBorder.BorderThickness = new Thickness(1d, 0d, 1d, 1d);
                WhiteBoardGridBorder.BorderThickness = new Thickness(1d, 0d, 0d, 1d);
                GreatetThanSymbol.Visibility = System.Windows.Visibility.Collapsed;
                LessThanSymbol.Visibility = System.Windows.Visibility.Visible;
                LogoSymbol.Visibility = System.Windows.Visibility.Collapsed;
                MainGridBorder.Visibility = System.Windows.Visibility.Visible;
                WhiteBoardGrid.Visibility = System.Windows.Visibility.Visible;
                ToastTitlebarBorder.Visibility = System.Windows.Visibility.Visible;
                if (!ShowHostWhiteBoardToolbar)
                {
                    HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                }
                this.CollapsedLeft = workleftArea + (300);
            }
        }

        /// <summary>
        /// Drags only while Left is above 20. Near the left screen edge a press sets Left to 30
        /// instead.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.Left > 20)
                this.DragMove();
            else
                this.Left = 30;
        }

        /// <summary>
        /// Toggles the host drawing toolbar. Opening it shows the whiteboard window on first use
        /// but keeps its canvas hidden until a tool is picked. Closing it clears the tool selection
        /// and hides the canvas; any strokes already drawn remain.
        /// </summary>
        private void WhiteBoardButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            if (!ShowHostWhiteBoardToolbar)
            {
                
                // Unchecking first means that a later tool click, which checks it again, fires
                // HideToggleButton_Checked.
                HideToggleButton.IsChecked = false;
                WhiteBoardGridBorder.BorderThickness = new Thickness(1d);
                ShowHostWhiteBoardToolbar = true;
                HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                if (!ShowCanvas)
                {
                    ShowCanvas = true;
                    Whiteboard.InkCanvas.Background = Brushes.Transparent;
                    Whiteboard.Show();
                }
                Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                Cursor.IsChecked = false;
                Pen.IsChecked = false;
                Eraser.IsChecked = false;             
                WhiteBoardGridBorder.BorderThickness = new Thickness(0d);
                HideToggleButton.IsChecked = false;
                Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
                ShowHostWhiteBoardToolbar = false;
                PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
                HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
                
            }
        }
        /// <summary>
        /// Shows the canvas and enables Capture and Clear, then restores the tool recorded in
        /// toolSelected. With no tool recorded, the canvas stays click-through: no editing mode and
        /// a transparent background.
        /// </summary>
        private void HideToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Visible;
            if (toolSelected == string.Empty)
            {
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                Cursor.IsChecked = false;
                Pen.IsChecked = false;
                Eraser.IsChecked = false;
            }
            else
            {
                if (toolSelected == "Cursor")
                {   
                     Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                     Whiteboard.InkCanvas.Background = Brushes.Transparent;
                    Cursor.IsChecked = true;
                }
                else if (toolSelected == "Pen")
                {
                    // Drawing tools give the canvas a faint white tint (alpha 17 of 255) and turn
                    // on inking.
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                    Pen.IsChecked = true;
                }
                else if (toolSelected == "Eraser")
                {
                    Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                    Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    Eraser.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Hides the canvas and disables Capture and Clear without deleting strokes, so checking
        /// the toggle again shows the same drawing.
        /// </summary>
        private void HideToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Cursor.IsChecked = false;
            Pen.IsChecked = false;
            Eraser.IsChecked = false;
            Capture.IsEnabled = false;
            Clear.IsEnabled = false;
            Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;

        }


        /// <summary>
        /// Applies the tool whose radio button was clicked. The label is read from the button's
        /// content tree (Border, then StackPanel, then the TextBlock at index 1), and it must be
        /// exactly "Cursor", "Pen" or "Eraser" for any branch below to run.
        /// </summary>
        private void DrawGroup_Click(object sender, RoutedEventArgs e)
        {
            Capture.IsEnabled = true;
            Clear.IsEnabled = true;
            Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Visible;
            string CursorOption = (((((((sender as RadioButton).Content as Border).Child) as StackPanel).Children[1]) as TextBlock).Text).ToString();
            this.cursor = CursorOption;
            // toolSelected is set before the toggle is checked, so if checking it fires
            // HideToggleButton_Checked, that handler restores the tool just clicked.
            this.toolSelected = CursorOption;
            HideToggleButton.IsChecked = true;
            if (CursorOption == "Cursor")
            {
                // The chosen tool and its drop-down arrow get the highlight border; the other
                // tools' borders become transparent.
                CursorBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
            else if (CursorOption == "Pen")
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenDropDownButtonBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                EraserDropDownBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                // A selected brush's ToString yields its ARGB string, for example "#FFFF0000" for
                // the first entry, which ColorConverter turns back into a Color for the pen.
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.SelectedItem.ToString());
                // The pen takes its width and height from the selected size entry's value, not
                // from its diameter.
                SizeItem tmp = (SizeItem)SizeList.SelectedItem;
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = tmp.value;
                Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = tmp.value;
            }
            else if (CursorOption == "Eraser")
            {
                CursorBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                PenBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                PenDropDownButtonBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EraserDropDownBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#71c4e0");
                Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                // The eraser becomes an ellipse value by value in size, taken from the selected
                // eraser size.
                int value = ((SizeItem)EraserSizeList.SelectedItem).value;                
                Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(value,value);
            }
        }

        /// <summary>
        /// Copies an area the size of the primary screen, starting at the work area's top-left
        /// corner, into a bitmap and offers to save it. Afterwards the canvas goes back to cursor
        /// mode, so clicks pass through it again.
        /// </summary>
        private void Capture_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            double left = workingArea.Left;
            double top = workingArea.Top;
            double width = System.Windows.SystemParameters.PrimaryScreenWidth;
            double height = System.Windows.SystemParameters.PrimaryScreenHeight;

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "RPCWhiteboard";
            sfd.Filter = "PNG Image|*.png|JPeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
            System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Png;
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap((int)width, (int)height))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp))
                {
                    // Opacity is 0 while the screen is copied and the save dialog is open, and set
                    // back to 1 afterwards.
                    this.Opacity = 0;
                    graphics.CopyFromScreen((int)left, (int)top, 0, 0, bmp.Size);
                    if (sfd.ShowDialog() == true)
                    {
                        // Saved as PNG data whichever filter the dialog shows.
                        bmp.Save(sfd.FileName, format);
                    }
                    this.Opacity = 1;
                }
            }
            Cursor.IsChecked = true;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            Whiteboard.InkCanvas.Background = Brushes.Transparent;
            Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;

        }
        /// <summary>
        /// Removes both ink strokes and any child elements placed on the canvas.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
        }

       

        /// <summary>
        /// AddedItems[0] is the newly chosen brush; its string form is parsed back to a Color.
        /// Closing the popup makes each pick a single click.
        /// </summary>
        private void colorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(e.AddedItems[0].ToString());
            PenPopUp.IsOpen = false;
        }

        /// <summary>
        /// Same size rule as DrawGroup_Click: value sets both stroke axes, and the popup closes.
        /// </summary>
        private void SizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            double diameter = ((SizeItem)SizeList.SelectedItem).value;
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = diameter;
            Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = diameter;
            PenPopUp.IsOpen = false;
        }

        /// <summary>
        /// Places the window at the right edge with its top 130 above the work-area bottom, then
        /// starts the listener for remote whiteboard commands.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            this.Left = workingArea.Right - this.Width;
            this.Top = workingArea.Bottom - 130;
            // Name of the system-wide event that the command source signals. The "Global\" prefix
            // puts it in the global kernel namespace, so any session can open it.
            this.WhiteBoardToolEvent = @"Global\WH_RPCHDWhiteboardToolEvent";
            var thread = new Thread(this.WaitForWhiteBoardToolEvent);
            // A background thread does not keep the process running after the foreground threads
            // end.
            thread.IsBackground = true;
            this.whiteBoardToolThread = thread;
            thread.Start();
        }

        /// <summary>
        /// Listener loop: blocks on the named event, then applies one JSON command per signal on
        /// the UI thread. "state" "1" shows the canvas and runs "tool"; "state" "0" hides it. Tool
        /// 1 is cursor, 2 pen, 3 eraser, 4 clear, and 5 clear then return to cursor.
        /// </summary>
        private void WaitForWhiteBoardToolEvent()
        {
            try
            {
                // Opens the named event, or creates it if it does not yet exist. It is
                // manual-reset and starts unsignalled.
                EventWaitHandle waitHandle = new EventWaitHandle(false,
                               EventResetMode.ManualReset, WhiteBoardToolEvent);
                while (true)
                {
                    try
                    {
                        waitHandle.WaitOne();
                        // A manual-reset event stays signalled until reset; without Reset the next
                        // WaitOne would return at once and the loop would apply the same file over
                        // and over.
                        waitHandle.Reset();
                        // Invoke runs the body on the UI thread and waits for it to finish,
                        // because the canvas and toolbar controls belong to that thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                                    string JsonTxt = string.Empty;
                                    using (StreamReader currReader = new StreamReader(json.Jsonpath()))
                                    {
                                        string line;
                                        while ((line = currReader.ReadLine()) != null)
                                        {
                                            // Lines are joined with no separator, so the JSON must
                                            // parse with its newlines removed.
                                            JsonTxt += line;

                                        }
                                    }
                                    var js = new JavaScriptSerializer();
                                    // All values must be JSON strings, for example
                                    // {"state":"1","tool":"2","pen_color":"0","pen_width":"4"}. A
                                    // missing key throws KeyNotFoundException, which the inner
                                    // catch logs before waiting again.
                                    var dict = js.Deserialize<Dictionary<string, string>>(JsonTxt);
                                
                                    if (dict["state"] == "1")
                                    {
                                        if (!ShowCanvas)
                                        {
                                            ShowCanvas = true;
                                            Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                            Whiteboard.Show();
                                        }
                                        Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Visible;
                                        
                                        if (dict["tool"] == "1")
                                        {
                                                // Tool 1 makes the canvas click-through
                                                // (transparent, no editing mode) with the normal
                                                // arrow cursor.
                                                Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                            }
                                    else if (dict["tool"] == "2")
                                    {
                                            int pen_color = 0;
                                            int pen_width = 0;
                                            Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
                                            Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                                            // pen_color is an index into the colour list: "0"
                                            // picks the first swatch and any negative number also
                                            // falls back to the first. An index past the end
                                            // throws, which the inner catch logs.
                                            if (int.TryParse(dict["pen_color"], out pen_color))
                                            {
                                                if(pen_color>=0)
                                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.Items[pen_color].ToString());
                                                else
                                                    Whiteboard.InkCanvas.DefaultDrawingAttributes.Color = (Color)ColorConverter.ConvertFromString(colorList.Items[0].ToString());
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Cannot Parse Pen color");
                                            }
                                            // pen_width sets both stroke axes; text that does not
                                            // parse is logged and the previous width stays.
                                            if (int.TryParse(dict["pen_width"], out pen_width))
                                            {
                                                Whiteboard.InkCanvas.DefaultDrawingAttributes.Width = pen_width;
                                                Whiteboard.InkCanvas.DefaultDrawingAttributes.Height = pen_width;
                                            }
                                            else
                                            {
                                                RPCSuiteLog.WriteLogFile("Cannot Parse Pen width");
                                            }
                                    }
                                    else if (dict["tool"] == "3")
                                    {
                                            int eraser_width = 0;
                                        Whiteboard.InkCanvas.Background = new SolidColorBrush(Color.FromArgb(17, 255, 255, 255));
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                                            // eraser_width sets both axes of the eraser ellipse;
                                            // text that does not parse leaves the previous eraser
                                            // unchanged.
                                            if (int.TryParse(dict["eraser_width"], out eraser_width))
                                            {
                                                Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(eraser_width, eraser_width);
                                            }

                                        }
                                    else if (dict["tool"] == "4")
                                    {
                                        if (Whiteboard.InkCanvas != null)
                                        {
                                            Whiteboard.InkCanvas.Strokes.Clear();
                                            Whiteboard.InkCanvas.Children.Clear();
                                        }                                       
                                    }
                                    else if (dict["tool"] == "5")
                                    {
                                        if (Whiteboard.InkCanvas != null)
                                        {
                                            Whiteboard.InkCanvas.Strokes.Clear();
                                            Whiteboard.InkCanvas.Children.Clear();
                                        }
                                        // Tool 5 also selects the Cursor radio button locally, so
                                        // the toolbar shows the same tool as the canvas.
                                        Cursor.IsChecked = true;
                                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                                        Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                                        Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                    }
                                    }
                                    else if (dict["state"] == "0")
                                    {
                                        // Hiding also creates and shows the whiteboard window
                                        // first if it has never been shown, so state "0" leaves
                                        // that window open with its canvas hidden.
                                        if (!ShowCanvas)
                                        {
                                            ShowCanvas = true;
                                            Whiteboard.InkCanvas.Background = Brushes.Transparent;
                                            Whiteboard.Show();
                                        }
                                        Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
                                    }
                        }));
                    }
                    catch (ThreadAbortException e)
                    {
                        // Thread.Abort from the Closed handler arrives here; the handle is closed
                        // and the loop ends.
                        waitHandle.Close();
                        break;
                    }
                    catch (Exception e)
                    {
                        // Any other failure (missing file, bad JSON, missing key, bad index) is
                        // logged, and the loop waits for the next signal.
                        RPCSuiteLog.WriteLogFile("WhiteBoard  Viewer Toolbar" + e.Message); ;
                    }
                }
            }
            catch (Exception e2)
            {
                RPCSuiteLog.WriteLogFile("Exception @ WaitForWhiteboardToolEvent [" + e2.Message + "]");
            }
        }

        /// <summary>
        /// Parses a number and falls back to 1.0: "12.5" gives 12.5 and "abc" gives 1.0.
        /// </summary>
        private double FontSizeToDouble(string s)
        {
            double result;
            if (double.TryParse(s, out result))
            {
                return result;
            }
            return 1.0;
        }

        private void Capture_MouseEnter(object sender, MouseEventArgs e)
        {
            Capture.Background = System.Windows.Media.Brushes.Bisque;
        }

        private void Capture_MouseLeave(object sender, MouseEventArgs e)
        {
            Capture.Background = System.Windows.Media.Brushes.Transparent;
        }

        /// <summary>
        /// The drop-down arrow also selects the pen, then opens its colour and size popup.
        /// </summary>
        private void PenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Pen.IsChecked = true;
            PenPopUp.IsOpen = true;
        }

        private void EraserDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            Eraser.IsChecked = true;
            EraserPopUp.IsOpen = true;
        }

        /// <summary>
        /// Resizes the eraser to the chosen value on both axes and closes the popup.
        /// </summary>
        private void EraserSizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int value = ((SizeItem)EraserSizeList.SelectedItem).value;
            Whiteboard.InkCanvas.EraserShape = new EllipseStylusShape(value, value);
            EraserPopUp.IsOpen = false;
        }

        /// <summary>
        /// Binds the three option lists to their controls. It must run after InitializeComponent,
        /// which creates those controls.
        /// </summary>
        private void ListPopulater()
        {
            SizeList.ItemsSource=sizeItemList;
            EraserSizeList.ItemsSource = eraserSizeItemList;
            colorList.ItemsSource = solidColorList;
        }

        /// <summary>
        /// Closes the whiteboard window and aborts the listener so no command is applied to a
        /// closed window.
        /// </summary>
        private void ToastPopUpNew_Window_Closed(object sender, EventArgs e)
        {
            if (Whiteboard != null)
                Whiteboard.Close();
            if (whiteBoardToolThread != null && whiteBoardToolThread.IsAlive)
                whiteBoardToolThread.Abort();
        }

        /// <summary>
        /// Closes the host toolbar and resets all drawing state: no tool selected, strokes and
        /// children cleared, canvas hidden and click-through, and the unpressed toolbar icon shown.
        /// </summary>
        private void HostToolbarClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {           
            ShowHostWhiteBoardToolbar = false;
            Cursor.IsChecked = false ;
            Pen.IsChecked = false ;
            Eraser.IsChecked = false ;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            if (Whiteboard.InkCanvas != null)
            {
                Whiteboard.InkCanvas.Strokes.Clear();
                Whiteboard.InkCanvas.Children.Clear();
            }
            WhiteBoardGridBorder.BorderThickness = new Thickness(0d);
            Whiteboard.InkCanvas.Background = Brushes.Transparent;
            Whiteboard.InkCanvas.Visibility = System.Windows.Visibility.Hidden;
            PressedHostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Hidden;
            HostWhiteboardToolbarIcon.Visibility = System.Windows.Visibility.Visible;
            HideToggleButton.IsChecked = false;
            Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
        }

        /// <summary>
        /// The override cursor is application-wide, so entering the notice forces the arrow even
        /// when a drawing tool has set the cross.
        /// </summary>
        private void ToastPopUpNew_Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
           Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;    
        }

        /// <summary>
        /// Leaving the notice restores the cross for pen or eraser. For the cursor tool it also
        /// makes the canvas click-through again.
        /// </summary>
        private void ToastPopUpNew_Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {           
            if(Pen.IsChecked==true || Eraser.IsChecked == true)
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;                    
            else if (Cursor.IsChecked==true)
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                Whiteboard.InkCanvas.EditingMode = InkCanvasEditingMode.None;
                Whiteboard.InkCanvas.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Size and location changes both clamp the window against the work area.
        /// </summary>
        private void ToastPopUpNew_Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CheckBounds();           
        }

        private void ToastPopUpNew_Window_LocationChanged(object sender, EventArgs e)
        {            
            this.CheckBounds();           
        }
        /// <summary>
        /// Keeps Left and Top at zero or more, and keeps the bottom edge at or above the work-area
        /// bottom. With a work-area bottom of 1040 and a height of 200, any Top above 840 becomes
        /// 840.
        /// </summary>
        private void CheckBounds()
        {
            System.Windows.Rect workingArea = System.Windows.SystemParameters.WorkArea;
            var totalTaskBarHeight = workingArea.Bottom;
            var totalWidth = workingArea.Right;

            if (this.Left < 0)
            {
                this.Left = 0;
            }
            if (this.Top < 0)
            {
                this.Top = 0;
            }
            if (this.Top + this.Height > totalTaskBarHeight)
            {
                this.Top = totalTaskBarHeight - this.Height;
            }

        }

        /// <summary>
        /// Hover swaps the collapsed strip's logo image; MouseLeave puts the normal image back.
        /// Both use relative resource paths.
        /// </summary>
        private void LogoSymbol_MouseEnter(object sender, MouseEventArgs e)
        {
            var uriSource1 = new Uri("Resources/strip1.png", UriKind.Relative);
            LogoSymbol.Source = new BitmapImage(uriSource1);
        }

        private void LogoSymbol_MouseLeave(object sender, MouseEventArgs e)
        {
            var uriSource1 = new Uri("Resources/strip-new-logo.png", UriKind.Relative);
            this.LogoSymbol.Source = new BitmapImage(uriSource1);
        }



        /// <summary>
        /// Inside the pen popup the arrow cursor is used for picking; leaving it restores the cross
        /// used for drawing.
        /// </summary>
        private void PenPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void PenPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
        }

        private void EraserPopUp_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Keeps the drop-down arrow's background transparent on hover.
        /// </summary>
        private void PenDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            PenDropDownButton.Background = Brushes.Transparent;
        }

        private void EraserDropDownButton_MouseEnter(object sender, MouseEventArgs e)
        {
            EraserDropDownButton.Background = Brushes.Transparent;
        }

        private void EraserPopUp_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Cross;
        }
    }
}
