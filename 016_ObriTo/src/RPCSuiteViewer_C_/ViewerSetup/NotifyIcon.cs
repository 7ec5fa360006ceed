/*
 * Wraps a Windows Forms tray icon in a WPF FrameworkElement so the viewer can show a system-tray
 * icon with a context menu from WPF code or XAML. Every constructor builds the icon and its
 * ContextMenuStrip through InitializeNotifyIcon, whose null check keeps later calls from building
 * them again. The state constructors and UpdateNotifyIcon then switch between the offline image
 * and text for state 3 and the online ones for any other state. Tray mouse events are translated
 * into WPF routed events, and menu clicks go either to public delegate fields the owner assigns or
 * to browser pages built from entries in RPCSettings.ini. The tray icon is disposed when the
 * dispatcher starts shutting down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Markup;
using WinForms = System.Windows.Forms;
using System.Drawing;

using ObriTo.Common;

namespace ObriTo
{
    /// <summary>
    /// ContentProperty routes text written between the element's XAML tags to Text through
    /// IAddChild.AddText, and Text becomes the tray tooltip.
    /// </summary>
    [ContentProperty("Text")]
    [DefaultEvent("MouseDoubleClick")]
    public class NotifyIcon : System.Windows.FrameworkElement, System.Windows.Markup.IAddChild
    {
        /// <summary>
        /// Shared settings reader; IsRPCServiceRunning, UpgradeAccount and OpenWebsiteLink_Click
        /// read login, user name and token entries from it.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");

        //Holds reference to the main suite
        private IxvaVan objIxvaVan = null;

        /// <summary>
        /// Callbacks the owner assigns. They are plain delegate fields that the handlers call
        /// Invoke on directly, so each must be set before its menu item or mouse action is used, or
        /// a NullReferenceException results. Close, preference and send-error are invoked with null
        /// sender and args.
        /// </summary>
        public System.EventHandler openEvent = null;
        public System.EventHandler enableDisableRPCEvent = null;
        public System.EventHandler closeEvent = null;
        public System.EventHandler SendErrorRPCEvent = null;
        public System.EventHandler PreferenceRPCEvent = null;

        //Event for check for update
        public System.EventHandler UpdateEvent = null;

        /// <summary>
        /// Tooltip text chosen by the state constructor before InitializeNotifyIcon runs, which
        /// copies it into notifyIcon.Text; with the parameterless constructor it stays empty.
        /// </summary>
        private string BaloonTipMessage = string.Empty;

        /// <summary>
        /// Parameterless path used from XAML: the icon is built with an empty tooltip and
        /// objIxvaVan stays null, and Send error report calls through that reference.
        /// </summary>
        public NotifyIcon()
        {
            InitializeNotifyIcon();
        }

        /// <summary>Tray variants the window asks for; NoLoginUserNotifyIcon is the signed-out state (3), the others signed in.</summary>
        public enum Variant
        {
            SPLWithInSession = 0,
            SPLWithoutInSession = 1,
            RPCService = 2,
            NoLoginUserNotifyIcon = 3
        }

        /// <summary>
        /// Casts the variant to its number, 0 to 3, and reuses the int constructor, where only 3
        /// picks the offline look.
        /// </summary>
        public NotifyIcon(IxvaVan obj, Variant variant) : this(obj, (int)variant)
        {
        }

        /// <summary>
        /// Same route for RPCViewer.NotifyIconState: the value is cast to int, so whichever member
        /// has underlying value 3 gets the offline icon and every other member gets the online one.
        /// </summary>
        public NotifyIcon(IxvaVan obj, ObriTo.RPC_Components.RPCViewer.NotifyIconState state) : this(obj, (int)state)
        {
        }

        /// <summary>
        /// Casts the state to int for the int overload, so the same value-3 rule applies.
        /// </summary>
        public void UpdateNotifyIcon(ObriTo.RPC_Components.RPCViewer.NotifyIconState state)
        {
            UpdateNotifyIcon((int)state);
        }

        /// <summary>
        /// Picks tooltip, icon and menu layout from nState and logs the state first. For example, 3
        /// gives the offline icon and Sign_HDViewer text and hides Preferences with its separator,
        /// while 0 (SPLWithInSession) gives the online icon and Logged_HDViewer.
        /// </summary>
        public NotifyIcon(IxvaVan obj, int nState) {
            RPCSuiteLog.WriteLogFile("nState" + nState.ToString());
            objIxvaVan = obj;
            string strTrayIconMsg = string.Empty;
            if (nState == 3)
            {
                strTrayIconMsg = ObriTo.Properties.strings.Sign_HDViewer;
            }
            else
            {
                strTrayIconMsg = ObriTo.Properties.strings.Logged_HDViewer;
            }
            // Must be set before InitializeNotifyIcon, which copies it into the tooltip only when
            // it first creates the icon.
            BaloonTipMessage = strTrayIconMsg;
            InitializeNotifyIcon();
            if (notifyIcon != null) {
                if (nState == 3) {
                    notifyIcon.Icon = FromImageSource("/Resources/Helpdesk/viewer-offline-trayicon.ico");
                    notifyIcon.Text = ObriTo.Properties.strings.Sign_HDViewer;
                    this.HidePreferenceMenuItem();
                }
                else {
                    notifyIcon.Icon = FromImageSource("/Resources/Helpdesk/viewer-online-trayicon.ico");
                    notifyIcon.Text = ObriTo.Properties.strings.Logged_HDViewer;
                }
                // Visibility is the inherited FrameworkElement property and defaults to Visible,
                // so a new instance shows in the tray at once.
                notifyIcon.Visible = FromVisibility(Visibility);
            }
        }

        /// <summary>
        /// Unlike ShowNotifyIcon, this lets exceptions propagate.
        /// </summary>
        public void HideNotifyIcon()
        {
            notifyIcon.Visible = false;
        }

        public void ShowNotifyIcon()
        {
            try
            {
                notifyIcon.Visible = true;
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Routed event raised from OnMouseClick; it bubbles, so WPF elements above this one can
        /// handle tray clicks.
        /// </summary>
        public static readonly System.Windows.RoutedEvent MouseClickEvent =
            System.Windows.EventManager.RegisterRoutedEvent(
                "MouseClick", System.Windows.RoutingStrategy.Bubble,
                typeof(System.Windows.Input.MouseButtonEventHandler),
                typeof(NotifyIcon));

        public event System.Windows.Input.MouseButtonEventHandler MouseClick
        {
            add { AddHandler(MouseClickEvent, value); }
            remove { RemoveHandler(MouseClickEvent, value); }
        }

        public static readonly System.Windows.RoutedEvent MouseDoubleClickEvent =
            System.Windows.EventManager.RegisterRoutedEvent(
                "MouseDoubleClick", System.Windows.RoutingStrategy.Bubble,
                typeof(System.Windows.Input.MouseButtonEventHandler),
                typeof(NotifyIcon));

        public event System.Windows.Input.MouseButtonEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// MouseDown1 and MouseUp1 attach to UIElement's own MouseDown and MouseUp routed events,
        /// which OnMouseDown and OnMouseUp raise on this element with the translated button.
        /// </summary>
        public event System.Windows.Input.MouseButtonEventHandler MouseDown1
        {
            add { AddHandler(System.Windows.UIElement.MouseDownEvent, value); }
            remove { RemoveHandler(System.Windows.UIElement.MouseDownEvent, value); }
        }

        public event System.Windows.Input.MouseButtonEventHandler MouseUp1
        {
            add { AddHandler(System.Windows.UIElement.MouseUpEvent, value); }
            remove { RemoveHandler(System.Windows.UIElement.MouseUpEvent, value); }
        }

        /// <summary>
        /// The balloon settings are dependency properties that are read only when the one-argument
        /// ShowBalloonTip copies them to the tray icon; OnPropertyChanged does not forward them.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BalloonTipIconProperty =
            System.Windows.DependencyProperty.Register(
                "BalloonTipIcon", typeof(BalloonTipIcon),
                typeof(NotifyIcon));

        public BalloonTipIcon BalloonTipIcon
        {
            get { return (BalloonTipIcon)GetValue(BalloonTipIconProperty); }
            set { SetValue(BalloonTipIconProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty BalloonTipTextProperty =
            System.Windows.DependencyProperty.Register(
                "BalloonTipText", typeof(string),
                typeof(NotifyIcon));

        public string BalloonTipText
        {
            get { return (string)GetValue(BalloonTipTextProperty); }
            set { SetValue(BalloonTipTextProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty BalloonTipTitleProperty =
            System.Windows.DependencyProperty.Register(
                "BalloonTipTitle", typeof(string),
                typeof(NotifyIcon));

        public string BalloonTipTitle
        {
            get { return (string)GetValue(BalloonTipTitleProperty); }
            set { SetValue(BalloonTipTitleProperty, value); }
        }
        string _strImagePath = string.Empty;
        /// <summary>
        /// Plain CLR property backed by _strImagePath rather than a dependency property; the tray
        /// image itself is set through FromImageSource in the constructors and UpdateNotifyIcon.
        /// </summary>
        public string Icon
        {
            get { return _strImagePath; }
            set { _strImagePath = value; }

        }

        /// <summary>
        /// Tray tooltip text: OnPropertyChanged copies each change to notifyIcon.Text.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextProperty =
            System.Windows.DependencyProperty.Register(
                "Text", typeof(string),
                typeof(NotifyIcon));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ShowCloseButtonProperty =
            System.Windows.DependencyProperty.Register(
                "ShowTrayIcon", typeof(System.Windows.Visibility),
                typeof(NotifyIcon));

        /// <summary>
        /// Mirrors dependency property changes onto the WinForms icon by matching the registered
        /// property name. Because every constructor calls InitializeNotifyIcon, initialized is
        /// already true when XAML or code sets properties, so changes go straight through.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (initialized)
            {
                switch (e.Property.Name)
                {
                    case "Icon":
                        notifyIcon.Icon = FromImageSource(Icon);
                        break;
                    case "Text":
                        notifyIcon.Text = Text;
                        break;
                    // FromVisibility maps Visible to true and both Hidden and Collapsed to false.
                    case "Visibility":
                        notifyIcon.Visible = FromVisibility(Visibility);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the three balloon properties to the tray icon before showing, so set them first.
        /// The icon cast converts by underlying value, so BalloonTipIcon members must be numbered
        /// the same as ToolTipIcon.
        /// </summary>
        public void ShowBalloonTip(int timeout)
        {
            notifyIcon.BalloonTipTitle = BalloonTipTitle;
            notifyIcon.BalloonTipText = BalloonTipText;
            notifyIcon.BalloonTipIcon = (WinForms.ToolTipIcon)BalloonTipIcon;
            notifyIcon.ShowBalloonTip(timeout);
        }

        /// <summary>
        /// Shows a balloon from the arguments alone and leaves the balloon dependency properties
        /// untouched; the icon is cast by underlying value as in the other overload.
        /// </summary>
        public void ShowBalloonTip(
            int timeout,
            string tipTitle,
            string tipText,
            BalloonTipIcon tipIcon)
        {
            notifyIcon.ShowBalloonTip(
                timeout, tipTitle, tipText, (WinForms.ToolTipIcon)tipIcon);
        }

        #region IAddChild Members

        /// <summary>
        /// Only text content is accepted; any child object throws.
        /// </summary>
        void System.Windows.Markup.IAddChild.AddChild(object value)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Called for text between the XAML tags. A null string is refused; otherwise it becomes
        /// Text and therefore the tooltip.
        /// </summary>
        void System.Windows.Markup.IAddChild.AddText(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            Text = text;
        }

        #endregion


        #region private stuff

        /// <summary>
        /// Runs after the element finishes initializing. InitializeNotifyIcon returns at once here
        /// because the constructor already built the icon, so the step that matters is hooking
        /// dispatcher shutdown.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeNotifyIcon();
            Dispatcher.ShutdownStarted += OnDispatcherShutdownStarted;
        }

        /// <summary>
        /// Disposing removes the icon from the tray. Only instances whose OnInitialized ran are
        /// hooked to this cleanup.
        /// </summary>
        private void OnDispatcherShutdownStarted(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
        }

        /// <summary>
        /// Loads an .ico from the application's resources through a relative URI such as
        /// /Resources/Helpdesk/viewer-online-trayicon.ico and wraps the stream in a
        /// System.Drawing.Icon.
        /// </summary>
        private static System.Drawing.Icon FromImageSource(string imageSource)
        {
            var iconStream =
                System.Windows.Application.GetResourceStream(
                    new Uri(imageSource, UriKind.Relative)).Stream;
            return new System.Drawing.Icon(iconStream);
        }

        /// <summary>
        /// Same resource lookup as FromImageSource, but decodes a bitmap; used for the menu item
        /// images.
        /// </summary>
        private static Bitmap FromImageSourceToBitmap(string imageSource)
        {
            var iconStream =
                System.Windows.Application.GetResourceStream(
                    new Uri(imageSource, UriKind.Relative)).Stream;
            Bitmap bmImage = new Bitmap(iconStream);
            return bmImage;
        }

        private static bool FromVisibility(System.Windows.Visibility visibility)
        {
            return visibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Maps each single WinForms button to its WPF counterpart. None or a combined value
        /// throws; OnMouseUp catches and logs this, but OnMouseDown and OnMouseClick do not.
        /// </summary>
        private System.Windows.Input.MouseButton ToMouseButton(
            WinForms.MouseButtons button)
        {
            switch (button)
            {
                case WinForms.MouseButtons.Left:
                    return System.Windows.Input.MouseButton.Left;
                case WinForms.MouseButtons.Right:
                    return System.Windows.Input.MouseButton.Right;
                case WinForms.MouseButtons.Middle:
                    return System.Windows.Input.MouseButton.Middle;
                case WinForms.MouseButtons.XButton1:
                    return System.Windows.Input.MouseButton.XButton1;
                case WinForms.MouseButtons.XButton2:
                    return System.Windows.Input.MouseButton.XButton2;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Reports the service as running only when the ServiceStarted entry under General Settings
        /// reads exactly "1". Any other value, a missing entry or an exception from the read gives
        /// false.
        /// </summary>
        public bool IsRPCServiceRunning()
        {
            bool bIsRunning = false;
            try
            {
                string strRemoteWindowShown = ini.Read("ServiceStarted", "General Settings");
                if (strRemoteWindowShown == "1")
                {
                    bIsRunning = true;
                }
            }
            catch (Exception)
            { }
            return bIsRunning;
        }

        /// <summary>
        /// Created once by InitializeNotifyIcon; the null check there keeps repeated calls from
        /// building a second icon and menu.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Set at the end of InitializeNotifyIcon; OnPropertyChanged ignores changes until then.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Base64-decodes encPwd and reads the bytes as UTF-8 into decPwd. A null or malformed
        /// input throws from Convert.FromBase64String.
        /// </summary>
        public void DecryptPasswords(string encPwd, ref string decPwd)
        {
            var encBytes = Convert.FromBase64String(encPwd);
            decPwd = Encoding.UTF8.GetString(encBytes);
        }

        /// <summary>
        /// Opens the upgrade page in the default browser. When the Login entry under
        /// DesktopIconClick is "true", it reads the ViewerAT token and the AT value keyed by the
        /// stored user name. It then builds a query from the trimmed, URL-encoded token, the
        /// unencoded topic and op=upgrade. Otherwise, or on any exception while reading or building
        /// the address, it opens the login page.
        /// </summary>
        private void UpgradeAccount()
        {
            try
            {
                string strLoginTopic = ini.Read("Login", "DesktopIconClick");
                if (strLoginTopic == "true")
                {
                    IniFile initoken = new IniFile("RPCSettings.ini");
                    string strToken = initoken.Read("ViewerAT", "AT");
                    string strUN = ini.Read("Username", "DesktopIconClick");
                    string strAT = ini.Read(strUN, "AT");
                    System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpchd/auto?token=" +
                        System.Web.HttpUtility.UrlEncode( strToken.Trim()) + "&topic="+ strAT +"&op=upgrade");
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpcnew/login");
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpcnew/login");
            }
        }

        /// <summary>
        /// Menu parts kept as fields so the Show and Hide methods can toggle them after
        /// construction.
        /// </summary>
        ContextMenuStrip TrayIconContextMenu;
        ToolStripMenuItem CloseMenuItem;
        ToolStripMenuItem WebHelpMenuItem;
        ToolStripMenuItem OpenMenuItem;
        ToolStripMenuItem SettingsMenuItem;
        ToolStripMenuItem SendErrorReprtItem;
        ToolStripMenuItem OpenCalvaBexWebsiteItm;
        ToolStripMenuItem AboutMenuItem;
        ToolStripSeparator TSP;
        ToolStripSeparator TSPWEB;
        ToolStripSeparator preference_toolstripseparator;
        
        /// <summary>
        /// Builds the tray icon and its menu on the first call only. Items end up in this order:
        /// Open (bold), TSPWEB, website, separator, Preferences, preference_toolstripseparator,
        /// Online help, separator, Send error report, separator, About, separator, Quit. TSPWEB and
        /// preference_toolstripseparator are kept in fields so they can be hidden with their
        /// neighbours; the other separators are anonymous.
        /// </summary>
        private void InitializeNotifyIcon() {
            if (notifyIcon == null) {
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                
                notifyIcon.Text = this.BaloonTipMessage;
                TrayIconContextMenu = new ContextMenuStrip();
                CloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                CloseMenuItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/Helpdesk/Quit-helpdesk.png");
                this.CloseMenuItem.Name = "CloseMenuItem";
                this.CloseMenuItem.Size = new System.Drawing.Size(152, 22);
                this.CloseMenuItem.Text = ObriTo.Properties.strings.Quit_HD;
                this.CloseMenuItem.Click += new System.EventHandler(this.CloseMenuItem_Click);

                WebHelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                WebHelpMenuItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/helpdesk/Online-help.png");
                this.WebHelpMenuItem.Name = "CalvaBexHelpMenuItem";
                this.WebHelpMenuItem.Size = new System.Drawing.Size(152, 22);
                this.WebHelpMenuItem.Text = ObriTo.Properties.strings.Online_Help;
                this.WebHelpMenuItem.Click += new System.EventHandler(this.WebHelp_Click);

                OpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                OpenMenuItem.Name = "OpenMenuItem";
                OpenMenuItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/Helpdesk/Launch-HelpDesk.png");
                OpenMenuItem.Size = new System.Drawing.Size(152, 22);
                OpenMenuItem.Text = ObriTo.Properties.strings.Launch_HDViewer;
                // The bold font is derived from the drop-down's font; left click and double-click
                // trigger the same openEvent as this item.
                OpenMenuItem.Font = new System.Drawing.Font(OpenMenuItem.DropDown.Font, System.Drawing.FontStyle.Bold);
                this.OpenMenuItem.Click += new System.EventHandler(this.OpenMenuItem_Click);
                
                //Settings menu item
                this.SettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                SettingsMenuItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/setting.png");
                this.SettingsMenuItem.Name = "SettingsMenuItem";
                this.SettingsMenuItem.Size = new System.Drawing.Size(152, 22);
                this.SettingsMenuItem.Text = ObriTo.Properties.strings.Preferences;
                this.SettingsMenuItem.Click += new System.EventHandler(this.SettingsMenuItem_Click);

                SendErrorReprtItem = new System.Windows.Forms.ToolStripMenuItem();
                this.SendErrorReprtItem.Name = "SendErrorReprtItem";
                SendErrorReprtItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/Helpdesk/Send-error-report.png");
                SendErrorReprtItem.Size = new System.Drawing.Size(152, 22);
                SendErrorReprtItem.Text = ObriTo.Properties.strings.Error_Report;
                SendErrorReprtItem.Click += new System.EventHandler(this.SendErrorReport_Click);


                OpenCalvaBexWebsiteItm = new System.Windows.Forms.ToolStripMenuItem();
                OpenCalvaBexWebsiteItm.Name = "OpenCalvaBexWebsiteItm";
                OpenCalvaBexWebsiteItm.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/Helpdesk/Helpdesk-web-access.png");
                OpenCalvaBexWebsiteItm.Size = new System.Drawing.Size(152, 22);
                OpenCalvaBexWebsiteItm.Text = ObriTo.Properties.strings.HD_Web;
                OpenCalvaBexWebsiteItm.Click += new System.EventHandler(this.OpenWebsiteLink_Click);

                TSP = new System.Windows.Forms.ToolStripSeparator();
                // SuspendLayout here and ResumeLayout(false) at the end batch the item additions;
                // the repeated Name and Size assignments set the same values each time.
                this.TrayIconContextMenu.SuspendLayout();
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.OpenMenuItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                TSPWEB = new System.Windows.Forms.ToolStripSeparator();
                TrayIconContextMenu.Items.Add(TSPWEB);
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { OpenCalvaBexWebsiteItm });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { SettingsMenuItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                preference_toolstripseparator = new System.Windows.Forms.ToolStripSeparator();
                TrayIconContextMenu.Items.Add(preference_toolstripseparator);

                TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { WebHelpMenuItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());

                TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { SendErrorReprtItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                AboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                AboutMenuItem.Image = (System.Drawing.Image)FromImageSourceToBitmap("/Resources/Helpdesk/helpdesk.png");
                this.AboutMenuItem.Name = "AboutMenuItem";
                this.AboutMenuItem.Size = new System.Drawing.Size(152, 22);
                this.AboutMenuItem.Text = ObriTo.Properties.strings.About_HD;
                this.AboutMenuItem.Click += new System.EventHandler(this.AboutMenuItem_Click);
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { AboutMenuItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);

                this.TrayIconContextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { CloseMenuItem });
                this.TrayIconContextMenu.Name = "TrayIconContextMenu";
                this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 170);
                this.TrayIconContextMenu.ResumeLayout(false);

                // With the strip attached, Windows Forms shows it on right-click by itself. This
                // is separate from ShowContextMenu, which opens the WPF ContextMenu.
                this.notifyIcon.ContextMenuStrip = this.TrayIconContextMenu;
                
                notifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
                notifyIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
                notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(OnMouseClick);
                notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(OnMouseDoubleClick);
                // Setting initialized last means OnPropertyChanged only touches notifyIcon once
                // the icon and its menu exist.
                initialized = true;
            }
        }
        /// <summary>
        /// Toggles only TSPWEB, the separator between Open and the website item.
        /// </summary>
        public void HideSeparator()
        {
            TSPWEB.Visible = false;
        }
        public void ShowSeparator()
        {
            TSPWEB.Visible = true;
        }
        /// <summary>
        /// Preferences and the separator after it are toggled together, so hiding them leaves a
        /// single separator between the website item and Online help.
        /// </summary>
        public void ShowPreferenceMenuItem()
        {
            SettingsMenuItem.Visible = true;
            preference_toolstripseparator.Visible = true;
        }
        public void HidePreferenceMenuItem()
        {
            SettingsMenuItem.Visible = false;
            preference_toolstripseparator.Visible = false;
        }
        public void ShowUpgradeMenu()
        {
        }
        public void HideUpgradeMenu()
        {
        }
        public void ShowAddComputers()
        {
        }
        public void HideAddComputers()
        {
        }
        /// <summary>
        /// Left click, double-click and the Open item's own click hide Open after openEvent runs;
        /// this brings it back.
        /// </summary>
        public void ShowOpenCalvaBexButton()
        {
            OpenMenuItem.Visible = true; 
        }
        public void HideOpenCalvaBexButton()
        {
            OpenMenuItem.Visible = false;
        }
        public void UpdateOnLogout()
        {
        }
        /// <summary>
        /// Forwards to closeEvent with null sender and args; the owner decides what quitting does.
        /// </summary>
        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            closeEvent.Invoke(null, null);  
        }

        /// <summary>
        /// Passes objIxvaVan, which is null when the parameterless constructor was used.
        /// </summary>
        private void AboutMenuItem_Click(object sender, EventArgs e)
        {
            CommonUtilityFunctions.AboutHelpDesk(objIxvaVan);
        }
        private void WebHelp_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/help/helpdesk/windows/default.htm"); 
        }

        /// <summary>
        /// Raises PreferenceRPCEvent; the item is hidden in signed-out state 3.
        /// </summary>
        private void SettingsMenuItem_Click(object sender, EventArgs e)
        {
            PreferenceRPCEvent.Invoke(null, null);
        }

        /// <summary>
        /// Switches icon and tooltip after construction: 3 selects offline, any other value online.
        /// Unlike the constructor, it leaves the Preferences item as it is and uses Logged_In
        /// rather than Logged_HDViewer as the online text, so callers toggle Preferences
        /// themselves.
        /// </summary>
        public void UpdateNotifyIcon(int nState)
        {
            if (nState == 3)
            {
                notifyIcon.Icon = FromImageSource("/Resources/Helpdesk/viewer-offline-trayicon.ico");
                notifyIcon.Text = ObriTo.Properties.strings.Sign_HDViewer;
            }
            else
            {
                notifyIcon.Icon = FromImageSource("/Resources/Helpdesk/viewer-online-trayicon.ico");
                notifyIcon.Text = ObriTo.Properties.strings.Logged_In;
            }
        }
        private void EnableDisable_Click(object sender, EventArgs e)
        {
            enableDisableRPCEvent.Invoke(null, null);
        }

        /// <summary>
        /// Opens the helpdesk website. With Login "true" under DesktopIconClick, it signs in
        /// through the token address with op=login, built the same way as in UpgradeAccount.
        /// Otherwise, or after a logged exception, it opens the plain login page. The stored
        /// Password is decoded along the way, so an entry that is not valid base64 also leads to
        /// the fallback.
        /// </summary>
        private void OpenWebsiteLink_Click(object sender, EventArgs e)
        {
            try
            {
                if (ini.Read("Login", "DesktopIconClick") == "true")
                {
                    string strPwd = string.Empty;
                    string strEPwd = ini.Read("Password", "DesktopIconClick");
                    IniFile initoken = new IniFile("RPCSettings.ini");
                    string strToken = initoken.Read("ViewerAT", "AT");
                    DecryptPasswords(strEPwd, ref strPwd);
                    string strUN = ini.Read("Username", "DesktopIconClick");
                    string strAT = ini.Read(strUN, "AT");
                    System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpchd/auto?token=" +
                        System.Web.HttpUtility.UrlEncode( strToken.Trim()) + "&topic="+ strAT +"&op=login");
                }
                else
                {
                    System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpchd/helpdesk/login");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception on OpenWebsiteLink_Click: " + ex.ToString());
                System.Diagnostics.Process.Start("https://www.helpdesk-portal.example/rpchd/helpdesk/login");
            }
        }

        private void CheckForUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateEvent.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception on CheckForUpdate_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Asks objIxvaVan.ShowNetWorkErrorWindow first; a false return stops here without raising
        /// SendErrorRPCEvent.
        /// </summary>
        private void SendErrorReport_Click(object sender, EventArgs e)
        {
            bool bNetConnection = false;
            bNetConnection = objIxvaVan.ShowNetWorkErrorWindow();
            if (!bNetConnection)
            {
                return;
            }
            SendErrorRPCEvent.Invoke(null, null);
        }
        /// <summary>
        /// Translates the press to a WPF event with timestamp 0 and the primary mouse device; an
        /// unmapped button throws from ToMouseButton.
        /// </summary>
        private void OnMouseDown(object sender, WinForms.MouseEventArgs e)
        {
            OnRaiseEvent(
                System.Windows.UIElement.MouseDownEvent,
                new System.Windows.Input.MouseButtonEventArgs(
                    System.Windows.Input.InputManager.Current.PrimaryMouseDevice,
                    0, ToMouseButton(e.Button)));
        }

        /// <summary>
        /// A right release opens the WPF ContextMenu if one is set, and a left release opens the
        /// viewer through openEvent and hides Open. Every button then raises the routed MouseUp.
        /// Exceptions, including a null openEvent or an unmapped button, are logged rather than
        /// rethrown.
        /// </summary>
        private void OnMouseUp(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    ShowContextMenu();
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    openEvent.Invoke(sender, e);
                    OpenMenuItem.Visible = false;
                }
                OnRaiseEvent(
                     System.Windows.UIElement.MouseUpEvent,
                     new System.Windows.Input.MouseButtonEventArgs(
                         System.Windows.Input.InputManager.Current.PrimaryMouseDevice,
                         0, ToMouseButton(e.Button)));
            }
            catch (Exception ex) { RPCSuiteLog.WriteLogFile("Exception mouse up: error " + ex.ToString()); 
            }
        }

        /// <summary>
        /// Uses the inherited WPF ContextMenu property, not TrayIconContextMenu, and places it at
        /// the mouse pointer; nothing happens when none is assigned.
        /// </summary>
        public void ShowContextMenu()
        {
            if (ContextMenu != null)
            {
                System.Windows.Controls.ContextMenuService.SetPlacement(ContextMenu, System.Windows.Controls.Primitives.PlacementMode.MousePoint);
                ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Centres the window on its owner and blocks until it closes.
        /// </summary>
        private void ShowDialog(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

        private void OnMouseClick(object sender, WinForms.MouseEventArgs e)
        {
            OnRaiseEvent(
                MouseClickEvent,
                new System.Windows.Input.MouseButtonEventArgs(
                    System.Windows.Input.InputManager.Current.PrimaryMouseDevice,
                    0, ToMouseButton(e.Button)));
        }

        /// <summary>
        /// Sets the routed event on the args before raising, because the MouseButtonEventArgs built
        /// by the callers carry none.
        /// </summary>
        private void OnRaiseEvent(
            System.Windows.RoutedEvent handler,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            e.RoutedEvent = handler;
            RaiseEvent(e);
        }

        /// <summary>
        /// A double-click opens the viewer the same way as a left release and hides Open.
        /// </summary>
        private void OnMouseDoubleClick(object sender, WinForms.MouseEventArgs e)
        {
            openEvent.Invoke(sender, e);
            OpenMenuItem.Visible = false;
        }

        /// <summary>
        /// After openEvent runs, the Open item stays hidden until ShowOpenCalvaBexButton restores
        /// it.
        /// </summary>
        public void OpenMenuItem_Click(object sender, EventArgs e)
        {
            openEvent.Invoke(sender, e);
            OpenMenuItem.Visible = false;
        }

        /// <summary>
        /// Public entry to UpgradeAccount, which opens the upgrade page or the login page in the
        /// browser.
        /// </summary>
        public void UpgradeNow_Click(object sender, EventArgs e)
        {
            UpgradeAccount();
        }
        #endregion

    }
}
