using System;
using System.ComponentModel;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// Interaction logic for IxvaVan.xaml
    /// </summary>
    public partial class IxvaVan : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.MainScreen = ((IxvaVan)(target));
                    this.MainScreen.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseLeftButtonDown);
                    this.MainScreen.LocationChanged += new System.EventHandler(this.MainScreen_LocationChanged);
                    this.MainScreen.Loaded += new System.Windows.RoutedEventHandler(this.MainScreen_Loaded);
                    this.MainScreen.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.MainScreen_MouseDown);
                    this.MainScreen.GotFocus += new System.Windows.RoutedEventHandler(this.MainScreen_GotFocus);
                    this.MainScreen.Closed += new System.EventHandler(this.MainScreen_Closed);
                    this.MainScreen.Closing += new System.ComponentModel.CancelEventHandler(this.MainScreen_Closing);
                    this.MainScreen.LayoutUpdated += new System.EventHandler(this.MainScreen_LayoutUpdated);
                    return;
                case 3:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DownArrowContextMenuEdit_Click);
                    return;
                case 4:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DownArrowContextMenuUnassign_Click);
                    return;
                case 5:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DownArrowContextMenuResolved_Click);
                    return;
                case 6:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DownArrowContextMenuCred_Click);
                    return;
                case 39:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuEdit_Click);
                    ((System.Windows.Controls.MenuItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseEnter);
                    ((System.Windows.Controls.MenuItem)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseLeave);
                    return;
                case 40:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuDelete_Click);
                    ((System.Windows.Controls.MenuItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseEnter);
                    ((System.Windows.Controls.MenuItem)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseLeave);
                    return;
                case 41:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuReslove_Click);
                    ((System.Windows.Controls.MenuItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseEnter);
                    ((System.Windows.Controls.MenuItem)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseLeave);
                    return;
                case 42:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ContextMenuCancel_Click);
                    ((System.Windows.Controls.MenuItem)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseEnter);
                    ((System.Windows.Controls.MenuItem)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.ContextMenu_MouseLeave);
                    return;
                case 43:
                    this.MainGrid = ((System.Windows.Controls.DockPanel)(target));
                    this.MainGrid.GotFocus += new System.Windows.RoutedEventHandler(this.MainGrid_GotFocus);
                    return;
                case 44:
                    this.canvasUpperRow = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 45:
                    this.imgHelpDeskLogo = ((System.Windows.Controls.Image)(target));
                    this.imgHelpDeskLogo.MouseEnter += new System.Windows.Input.MouseEventHandler(this.imgHelpDeskLogo_MouseEnter);
                    this.imgHelpDeskLogo.MouseLeave += new System.Windows.Input.MouseEventHandler(this.imgHelpDeskLogo_MouseLeave);
                    this.imgHelpDeskLogo.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.imgHelpDeskLogo_MouseDown);
                    return;
                case 46:
                    this.txtversion = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 47:
                    this.cmbNewAccountHostGroups = ((System.Windows.Controls.ComboBox)(target));
                    this.cmbNewAccountHostGroups.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cmbNewAccountHostGroups_SelectionChanged);
                    return;
                case 48:
                    this.LogoutMenu = ((System.Windows.Controls.Menu)(target));
                    this.LogoutMenu.GotFocus += new System.Windows.RoutedEventHandler(this.LogoutMenu_GotFocus);
                    this.LogoutMenu.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LogoutMenu_MouseEnter);
                    this.LogoutMenu.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.LogoutMenu.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.MenuItem_PreviewMouseDown);
                    return;
                case 49:
                    this.UsernameDisplayStack = ((System.Windows.Controls.StackPanel)(target));
                    this.UsernameDisplayStack.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameDisplayStack_MouseEnter);
                    this.UsernameDisplayStack.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    this.UsernameDisplayStack.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    return;
                case 50:
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    ((System.Windows.Controls.Grid)(target)).MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    return;
                case 51:
                    this.Dot = ((System.Windows.Shapes.Ellipse)(target));
                    this.Dot.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    this.Dot.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    return;
                case 52:
                    this.UsernameForDisplayLabel = ((System.Windows.Controls.TextBlock)(target));
                    this.UsernameForDisplayLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    this.UsernameForDisplayLabel.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    return;
                case 53:
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CloseContextMenu);
                    return;
                case 54:
                    this.LogoutArrow = ((System.Windows.Controls.Image)(target));
                    return;
                case 55:
                    this.sendFeedbackToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.sendFeedbackToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.helpToolStripMenuItem_Click);
                    return;
                case 57:
                    this.AboutRemotePC = ((System.Windows.Controls.MenuItem)(target));
                    this.AboutRemotePC.Click += new System.Windows.RoutedEventHandler(this.AboutRemotePC_Click);
                    return;
                case 59:
                    this.logoutStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.logoutStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.logoutToolStripMenuItem_Click);
                    return;
                case 61:
                    this.menu1 = ((System.Windows.Controls.Menu)(target));
                    return;
                case 62:
                    this.optionsToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.optionsToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.settingsToolStripMenuItem_Click);
                    this.optionsToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseEnter);
                    this.optionsToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.optionsToolStripMenuItem_MouseLeave);
                    this.optionsToolStripMenuItem.GotFocus += new System.Windows.RoutedEventHandler(this.optionsToolStripMenuItem_GotFocus);
                    this.optionsToolStripMenuItem.LostFocus += new System.Windows.RoutedEventHandler(this.optionsToolStripMenuItem_LostFocus);
                    return;
                case 63:
                    this.SettingsIcon = ((System.Windows.Controls.Image)(target));
                    return;
                case 64:
                    this.helpToolStripMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    this.helpToolStripMenuItem.MouseEnter += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseEnter);
                    this.helpToolStripMenuItem.MouseLeave += new System.Windows.Input.MouseEventHandler(this.helpToolStripMenuItem_MouseLeave);
                    this.helpToolStripMenuItem.GotFocus += new System.Windows.RoutedEventHandler(this.helpToolStripMenuItem_GotFocus);
                    this.helpToolStripMenuItem.LostFocus += new System.Windows.RoutedEventHandler(this.helpToolStripMenuItem_LostFocus);
                    this.helpToolStripMenuItem.Click += new System.Windows.RoutedEventHandler(this.aboutToolStripMenuItem_Click);
                    return;
                case 65:
                    this.HelpIcon = ((System.Windows.Controls.Image)(target));
                    return;
                case 66:
                    this.brdUpperGrid = ((System.Windows.Controls.Border)(target));
                    return;
                case 67:
                    this.LoggedInOptionsStrip = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 68:
                    this.SearchFilterBar = ((System.Windows.Controls.Label)(target));
                    return;
                case 69:
                    this.LeftUpperServiceQueueGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 70:
                    this.MainUIServiceQueueTB = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 71:
                    this.ServiceQueueBack = ((System.Windows.Controls.Image)(target));
                    this.ServiceQueueBack.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.ServiceQueueBack.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.ServiceQueueBack.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ServiceQueueBack_MouseLeftButtonDown);
                    return;
                case 72:
                    this.SelectedListName = ((System.Windows.Controls.TextBlock)(target));
                    this.SelectedListName.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SelectedListName_MouseLeftButtonDown);
                    return;
                case 73:
                    this.BorderForSearch = ((System.Windows.Controls.Border)(target));
                    this.BorderForSearch.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseLeftButtonDown);
                    this.BorderForSearch.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BorderForSearch_MouseRightButtonDown);
                    return;
                case 74:
                    this.treeSearchBox = ((System.Windows.Controls.TextBox)(target));
                    this.treeSearchBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.treeSearchBox_TextChanged);
                    this.treeSearchBox.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.treeSearchBox_MouseRightButtonDown);
                    this.treeSearchBox.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.treeSearchBox_GotFocus);
                    return;
                case 75:
                    this.SearchImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 76:
                    this.SearchCloseImage = ((System.Windows.Controls.Image)(target));
                    this.SearchCloseImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SearchCloseImage_MouseDown);
                    this.SearchCloseImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.SearchCloseImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 77:
                    this.ServiceQueueOpen = ((System.Windows.Controls.Image)(target));
                    this.ServiceQueueOpen.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ServiceQueueOpen_MouseEnter);
                    this.ServiceQueueOpen.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ServiceQueueOpen_MouseLeave);
                    this.ServiceQueueOpen.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ServiceQueueOpen_MouseLeftButtonDown);
                    return;
                case 78:
                    this.LoggedInLabelSelect = ((System.Windows.Controls.Label)(target));
                    return;
                case 79:
                    this.RefreshIcon = ((System.Windows.Controls.Image)(target));
                    this.RefreshIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseEnter);
                    this.RefreshIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.RefreshIcon_MouseLeave);
                    this.RefreshIcon.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.RefreshIcon_MouseDown);
                    return;
                case 80:
                    this.TechniciansButton = ((System.Windows.Controls.Border)(target));
                    this.TechniciansButton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TechniciansTextblock_MouseLeftButtonDown);
                    this.TechniciansButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.TechniciansButton_MouseEnter);
                    this.TechniciansButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.TechniciansButton_MouseLeave);
                    return;
                case 81:
                    this.TechniciansTextblock = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 82:
                    this.CreateConnectionIDLabel = ((System.Windows.Controls.Border)(target));
                    this.CreateConnectionIDLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CreateConnectionIDLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.CreateConnectionIDLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CCIDContent_MouseLeftButtonDown);
                    return;
                case 83:
                    this.CCIDContent = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 84:
                    this.LoginPanel = ((System.Windows.Controls.Grid)(target));
                    this.LoginPanel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.LoginPanel_MouseDown);
                    return;
                case 85:
                    this.Controller = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 86:
                    this.ServiceQueueLoadGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 87:
                    this.AutoLoginWait = ((System.Windows.Controls.Image)(target));
                    return;
                case 88:
                    this.ProgessRing1 = ((System.Windows.Controls.Image)(target));
                    return;
                case 89:
                    this.CCIDGrid_Options = ((System.Windows.Controls.Grid)(target));
                    return;
                case 90:
                    this.BackFromCCID = ((System.Windows.Controls.Image)(target));
                    this.BackFromCCID.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.BackFromCCID.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.BackFromCCID.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromCCID_MouseDown);
                    return;
                case 91:
                    this.Customername = ((System.Windows.Controls.TextBox)(target));
                    this.Customername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.Customername_TextChanged);
                    return;
                case 92:
                    this.CustomernameError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 93:
                    this.EmailAddress = ((System.Windows.Controls.TextBox)(target));
                    this.EmailAddress.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.EmailAddress_TextChanged);
                    return;
                case 94:
                    this.EmailAddressError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 95:
                    this.Description = ((System.Windows.Controls.TextBox)(target));
                    this.Description.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.Description_TextChanged);
                    return;
                case 96:
                    this.DescriptionError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 97:
                    this.CCIDGroupCombobox = ((System.Windows.Controls.ComboBox)(target));
                    this.CCIDGroupCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CCIDGroupCombobox_SelectionChanged);
                    return;
                case 98:
                    this.CCIDAssigneeCombobox = ((System.Windows.Controls.ComboBox)(target));
                    this.CCIDAssigneeCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CCIDAssigneeCombobox_SelectionChanged);
                    return;
                case 99:
                    this.CCIDError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 100:
                    this.CreateBtn = ((System.Windows.Controls.Button)(target));
                    this.CreateBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CreateBtn.Click += new System.Windows.RoutedEventHandler(this.CreateBtn_Click);
                    this.CreateBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 101:
                    this.EditWindowGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 102:
                    this.EditGrid = ((System.Windows.Controls.Image)(target));
                    this.EditGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.EditGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.EditGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromCCID_MouseDown);
                    return;
                case 103:
                    this.EditGridHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 104:
                    this.EditConnectionIDText = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 105:
                    this.EditShareLinkTB = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 106:
                    this.EditCopiedLinkbtn = ((System.Windows.Controls.Button)(target));
                    return;
                case 107:
                    this.CopyLink = ((System.Windows.Controls.Button)(target));
                    this.CopyLink.MouseEnter += new System.Windows.Input.MouseEventHandler(this.CopyLink_MouseEnter);
                    this.CopyLink.Click += new System.Windows.RoutedEventHandler(this.CopyLink_Click);
                    this.CopyLink.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 108:
                    this.CustnameTB = ((System.Windows.Controls.TextBox)(target));
                    this.CustnameTB.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.CustnameTB_TextChanged);
                    return;
                case 109:
                    this.EmailAddTB = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 110:
                    this.EditdescriptionTB = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 111:
                    this.EditGroupCombobox = ((System.Windows.Controls.ComboBox)(target));
                    this.EditGroupCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.EditGroupCombobox_SelectionChanged);
                    return;
                case 112:
                    this.EditAssigneeCombobox = ((System.Windows.Controls.ComboBox)(target));
                    this.EditAssigneeCombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.EditAssigneeCombobox_SelectionChanged);
                    return;
                case 113:
                    this.EditError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 114:
                    this.EditSaveIDBtn = ((System.Windows.Controls.Button)(target));
                    this.EditSaveIDBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.EditSaveIDBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.EditSaveIDBtn.Click += new System.Windows.RoutedEventHandler(this.EditSaveIDBtn_Click);
                    return;
                case 115:
                    this.CancelIDBtn = ((System.Windows.Controls.Button)(target));
                    this.CancelIDBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CancelIDBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.CancelIDBtn.Click += new System.Windows.RoutedEventHandler(this.CancelIDBtn_Click);
                    return;
                case 116:
                    this.ShareUniqueLinkGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 117:
                    this.BackFromSULGrid = ((System.Windows.Controls.Image)(target));
                    this.BackFromSULGrid.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromSULGrid_MouseLeftButtonDown);
                    this.BackFromSULGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.BackFromSULGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 118:
                    this.hyperlinkText = ((System.Windows.Controls.TextBlock)(target));
                    this.hyperlinkText.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.hyperlinkText_MouseLeftButtonDown);
                    this.hyperlinkText.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.hyperlinkText.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 119:
                    this.ShareLinkConnectionID = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 120:
                    this.CopylinkHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 121:
                    this.ShareLinkTB = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 122:
                    this.ShareCopyLink = ((System.Windows.Controls.Button)(target));
                    this.ShareCopyLink.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.ShareCopyLink.Click += new System.Windows.RoutedEventHandler(this.ShareCopyLink_Click);
                    this.ShareCopyLink.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 123:
                    this.ShareCopiedLinkbtn = ((System.Windows.Controls.Button)(target));
                    return;
                case 124:
                    this.ShareOK = ((System.Windows.Controls.Button)(target));
                    this.ShareOK.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.ShareOK.Click += new System.Windows.RoutedEventHandler(this.ShareOK_Click);
                    this.ShareOK.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 125:
                    this.CreateAnotherID = ((System.Windows.Controls.Button)(target));
                    this.CreateAnotherID.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CreateAnotherID.Click += new System.Windows.RoutedEventHandler(this.CreateAnotherID_Click);
                    this.CreateAnotherID.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 126:
                    this.LoginGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 127:
                    this.label4 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 128:
                    this.username = ((System.Windows.Controls.TextBox)(target));
                    this.username.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.username_TextChanged);
                    this.username.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
                    this.username.GotFocus += new System.Windows.RoutedEventHandler(this.username_GotFocus);
                    this.username.LostFocus += new System.Windows.RoutedEventHandler(this.username_LostFocus);
                    this.username.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.username_MouseLeftButtonDown);
                    return;
                case 129:
                    ((System.Windows.Controls.Border)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseLeftButtonDown);
                    ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Border_MouseEnter);
                    ((System.Windows.Controls.Border)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Border_MouseLeave);
                    return;
                case 130:
                    this.password = ((System.Windows.Controls.PasswordBox)(target));
                    this.password.KeyDown += new System.Windows.Input.KeyEventHandler(this.password_KeyDown);
                    this.password.PasswordChanged += new System.Windows.RoutedEventHandler(this.password_PasswordChanged);
                    return;
                case 131:
                    this.RememberMeCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.RememberMeCheckBox.Checked += new System.Windows.RoutedEventHandler(this.Remember_CheckBox_Checked);
                    this.RememberMeCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.RememberMe_Unchecked);
                    this.RememberMeCheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Remember_CheckBox_MouseEnter);
                    this.RememberMeCheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Remember_CheckBox_MouseLeave);
                    return;
                case 132:
                    this.ForgotPasswordButton = ((System.Windows.Controls.Button)(target));
                    this.ForgotPasswordButton.Click += new System.Windows.RoutedEventHandler(this.ForgotPasswordButton_Click);
                    return;
                case 134:
                    this.SSOButton = ((System.Windows.Controls.Button)(target));
                    this.SSOButton.Click += new System.Windows.RoutedEventHandler(this.SSOButton_Click);
                    return;
                case 136:
                    this.LoginButton = ((System.Windows.Controls.Button)(target));
                    this.LoginButton.Click += new System.Windows.RoutedEventHandler(this.LoginButton_Click);
                    this.LoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
                    this.LoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
                    return;
                case 137:
                    this.LoginErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 138:
                    this.brdGoogleLogin = ((System.Windows.Controls.Border)(target));
                    this.brdGoogleLogin.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.brdGoogleLogin_MouseLeftButtonDown);
                    this.brdGoogleLogin.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseEnter);
                    this.brdGoogleLogin.MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseLeave);
                    return;
                case 139:
                    ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseEnter);
                    ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseLeave);
                    return;
                case 140:
                    ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseEnter);
                    ((System.Windows.Controls.Image)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdGoogleLogin_MouseLeave);
                    return;
                case 141:
                    this.txtGoogle = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 142:
                    this.brdMicrosoftLogin = ((System.Windows.Controls.Border)(target));
                    this.brdMicrosoftLogin.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.brdMicrosoftLogin_MouseLeftButtonDown);
                    this.brdMicrosoftLogin.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseEnter);
                    this.brdMicrosoftLogin.MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseLeave);
                    return;
                case 143:
                    ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseEnter);
                    ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseLeave);
                    return;
                case 144:
                    ((System.Windows.Controls.Image)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseEnter);
                    ((System.Windows.Controls.Image)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseLeave);
                    return;
                case 145:
                    this.txtMicrosoft = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 146:
                    this.brdAppleLogin = ((System.Windows.Controls.Border)(target));
                    this.brdAppleLogin.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.brdAppleLogin_MouseLeftButtonDown);
                    this.brdAppleLogin.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdAppleLogin_MouseEnter);
                    this.brdAppleLogin.MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdAppleLogin_MouseLeave);
                    return;
                case 147:
                    ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseEnter);
                    ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdMicrosoftLogin_MouseLeave);
                    return;
                case 148:
                    this.txtApple = ((System.Windows.Controls.TextBlock)(target));
                    this.txtApple.MouseEnter += new System.Windows.Input.MouseEventHandler(this.brdAppleLogin_MouseEnter);
                    this.txtApple.MouseLeave += new System.Windows.Input.MouseEventHandler(this.brdAppleLogin_MouseLeave);
                    return;
                case 149:
                    this.brdConnectingPanel = ((System.Windows.Controls.Border)(target));
                    return;
                case 150:
                    this.txtThirdPartyConnecting = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 151:
                    this.ConnectingIcons = ((System.Windows.Controls.Image)(target));
                    return;
                case 152:
                    this.ConnectionClose = ((System.Windows.Controls.Image)(target));
                    this.ConnectionClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ConnectionClose_MouseLeftButtonDown);
                    this.ConnectionClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConnectionClose_MouseEnter);
                    this.ConnectionClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConnectionClose_MouseLeave);
                    return;
                case 153:
                    this.SSOLoginGrid = ((System.Windows.Controls.Grid)(target));
                    this.SSOLoginGrid.KeyDown += new System.Windows.Input.KeyEventHandler(this.SSOLoginGrid_KeyDown);
                    return;
                case 154:
                    this.ssousername = ((System.Windows.Controls.TextBox)(target));
                    this.ssousername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.ssousername_TextChanged);
                    this.ssousername.GotFocus += new System.Windows.RoutedEventHandler(this.ssousername_GotFocus);
                    this.ssousername.LostFocus += new System.Windows.RoutedEventHandler(this.ssousername_LostFocus);
                    this.ssousername.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ssousername_MouseLeftButtonDown);
                    this.ssousername.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.username_PreviewKeyDown);
                    return;
                case 155:
                    this.SSODropDown = ((System.Windows.Controls.Border)(target));
                    this.SSODropDown.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SSODropDown_MouseLeftButtonDown);
                    this.SSODropDown.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SSODropDown_MouseEnter);
                    this.SSODropDown.MouseLeave += new System.Windows.Input.MouseEventHandler(this.SSODropDown_MouseLeave);
                    return;
                case 156:
                    this.UsernameDropdown = ((System.Windows.Controls.Image)(target));
                    return;
                case 157:
                    this.SSORemember_CheckBox = ((System.Windows.Controls.CheckBox)(target));
                    this.SSORemember_CheckBox.Checked += new System.Windows.RoutedEventHandler(this.SSORememberme_Checked);
                    this.SSORemember_CheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.Rememberme_Unchecked);
                    this.SSORemember_CheckBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.SSORemember_CheckBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 158:
                    this.NonSSOButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 159:
                    this.NonSSOButton = ((System.Windows.Controls.Button)(target));
                    this.NonSSOButton.Click += new System.Windows.RoutedEventHandler(this.NonSSOButton_Click);
                    return;
                case 161:
                    this.SSOLoginButton = ((System.Windows.Controls.Button)(target));
                    this.SSOLoginButton.Click += new System.Windows.RoutedEventHandler(this.SSOLoginButton_Click);
                    this.SSOLoginButton.MouseEnter += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseEnter);
                    this.SSOLoginButton.MouseLeave += new System.Windows.Input.MouseEventHandler(this.LoginButton_MouseLeave);
                    return;
                case 162:
                    this.NonSSODisableButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 163:
                    this.NonSSODisableButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 164:
                    this.SSODisableLoginButton = ((System.Windows.Controls.Button)(target));
                    return;
                case 165:
                    this.SSOLoginErrorText = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 166:
                    this.SSOConnectingPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 167:
                    this.SSOConnectingAnimation = ((System.Windows.Controls.Image)(target));
                    return;
                case 168:
                    this.btnSSOConnectionClose = ((System.Windows.Controls.Image)(target));
                    this.btnSSOConnectionClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.btnSSOConnectionClose_MouseLeftButtonDown);
                    this.btnSSOConnectionClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.ConnectionClose_MouseEnter);
                    this.btnSSOConnectionClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.ConnectionClose_MouseLeave);
                    return;
                case 169:
                    this.LoggedInGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 170:
                    this.HeaderPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 171:
                    this.CNHeadGrid = ((System.Windows.Controls.Grid)(target));
                    this.CNHeadGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.CNHeadGrid_MouseDown);
                    this.CNHeadGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CNHeadGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 172:
                    this.CustomernameHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 173:
                    this.CNSortImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 174:
                    this.StHeadeGrid = ((System.Windows.Controls.Grid)(target));
                    this.StHeadeGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.StHeadeGrid_MouseDown);
                    this.StHeadeGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.StHeadeGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 175:
                    this.StatusHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 176:
                    this.StSortImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 177:
                    this.AssigneeHeaderGrid = ((System.Windows.Controls.Grid)(target));
                    this.AssigneeHeaderGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.AssigneeHeaderGrid_MouseDown);
                    this.AssigneeHeaderGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.AssigneeHeaderGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 178:
                    this.AssSortImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 179:
                    this.GroupHeaderLabel = ((System.Windows.Controls.Grid)(target));
                    this.GroupHeaderLabel.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.GroupHeaderLabel_MouseDown);
                    this.GroupHeaderLabel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.GroupHeaderLabel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 180:
                    this.GroupHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 181:
                    this.GHSortImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 182:
                    this.HostListView = ((System.Windows.Controls.ListView)(target));
                    this.HostListView.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HostListView_PreviewMouseRightButtonDown);
                    return;
                case 184:
                    this.FooterPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 185:
                    this.Totalusers = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 186:
                    this.TotalusersCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 187:
                    this.ActiveImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 188:
                    this.Activeusers = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 189:
                    this.ActiveusersCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 190:
                    this.OnlineImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 191:
                    this.OnlineUsers = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 192:
                    this.OnlineUsersCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 193:
                    this.InsessionImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 194:
                    this.InProgressusers = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 195:
                    this.InProgressusersCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 196:
                    this.OfflineImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 197:
                    this.Inactiveusers = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 198:
                    this.InactiveusersCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 199:
                    this.EmptyList = ((System.Windows.Controls.Grid)(target));
                    return;
                case 200:
                    this.CCIDGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 201:
                    this.CCIDGridHeaderPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 202:
                    this.CreateConnectionIDBtn = ((System.Windows.Controls.Button)(target));
                    this.CreateConnectionIDBtn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.CreateConnectionIDBtn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.CreateConnectionIDBtn.Click += new System.Windows.RoutedEventHandler(this.CreateConnectionIDBtn_Click);
                    return;
                case 203:
                    this.CCIDGridFooterPanel = ((System.Windows.Controls.Grid)(target));
                    return;
                case 204:
                    this.LoggedInGridNewAccounts = ((System.Windows.Controls.Grid)(target));
                    return;
                case 205:
                    this.tbtnAccessCustomerDevice = ((System.Windows.Controls.RadioButton)(target));
                    this.tbtnAccessCustomerDevice.KeyDown += new System.Windows.Input.KeyEventHandler(this.tbtnAccessCustomerDevice_KeyDown);
                    this.tbtnAccessCustomerDevice.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Control_MouseEnter);
                    this.tbtnAccessCustomerDevice.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Control_MouseLeave);
                    return;
                case 206:
                    this.tbtnShareMyScreen = ((System.Windows.Controls.RadioButton)(target));
                    this.tbtnShareMyScreen.KeyDown += new System.Windows.Input.KeyEventHandler(this.tbtnAccessCustomerDevice_KeyDown);
                    this.tbtnShareMyScreen.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Control_MouseEnter);
                    this.tbtnShareMyScreen.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Control_MouseLeave);
                    return;
                case 207:
                    this.lblEmailAddErrorMsg = ((System.Windows.Controls.Label)(target));
                    return;
                case 208:
                    this.txtEmailAddressOpt = ((System.Windows.Controls.TextBox)(target));
                    this.txtEmailAddressOpt.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtEmailAddress_TextChanged);
                    this.txtEmailAddressOpt.KeyUp += new System.Windows.Input.KeyEventHandler(this.txtEmailAddressOpt_KeyUp);
                    this.txtEmailAddressOpt.KeyDown += new System.Windows.Input.KeyEventHandler(this.txtEmailAddressOpt_KeyDown);
                    this.txtEmailAddressOpt.MouseEnter += new System.Windows.Input.MouseEventHandler(this.txtEmailAddressOpt_MouseEnter);
                    this.txtEmailAddressOpt.MouseLeave += new System.Windows.Input.MouseEventHandler(this.txtEmailAddressOpt_MouseLeave);
                    return;
                case 209:
                    this.btnStartNow = ((System.Windows.Controls.Button)(target));
                    this.btnStartNow.Click += new System.Windows.RoutedEventHandler(this.btnStartNow_Click);
                    this.btnStartNow.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Control_MouseEnter);
                    this.btnStartNow.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Control_MouseLeave);
                    return;
                case 210:
                    this.btnSchedule = ((System.Windows.Controls.Button)(target));
                    this.btnSchedule.Click += new System.Windows.RoutedEventHandler(this.btnSchedule_Click);
                    this.btnSchedule.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Control_MouseEnter);
                    this.btnSchedule.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Control_MouseLeave);
                    return;
                case 211:
                    this.rbtnSessions = ((System.Windows.Controls.RadioButton)(target));
                    this.rbtnSessions.Click += new System.Windows.RoutedEventHandler(this.rbtnSession_Click);
                    this.rbtnSessions.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.rbtnSessions.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 212:
                    this.brdSessions = ((System.Windows.Controls.Border)(target));
                    return;
                case 213:
                    this.rbtnHistory = ((System.Windows.Controls.RadioButton)(target));
                    this.rbtnHistory.Click += new System.Windows.RoutedEventHandler(this.rbtnHistory_Click);
                    this.rbtnHistory.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.rbtnHistory.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 214:
                    this.brdHistory = ((System.Windows.Controls.Border)(target));
                    return;
                case 215:
                    this.rbtnFavorites = ((System.Windows.Controls.RadioButton)(target));
                    this.rbtnFavorites.Click += new System.Windows.RoutedEventHandler(this.rbtnFavorites_Click);
                    this.rbtnFavorites.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.rbtnFavorites.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 216:
                    this.brdFavorites = ((System.Windows.Controls.Border)(target));
                    return;
                case 217:
                    this.lblTotalSession = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 218:
                    this.lblTotalHistory = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 219:
                    this.lblTotalFavorites = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 220:
                    this.lblTotalCount = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 221:
                    this.imgRefreshNewAccount = ((System.Windows.Controls.Image)(target));
                    this.imgRefreshNewAccount.MouseEnter += new System.Windows.Input.MouseEventHandler(this.imgRefreshNewAccount_MouseEnter);
                    this.imgRefreshNewAccount.MouseLeave += new System.Windows.Input.MouseEventHandler(this.imgRefreshNewAccount_MouseLeave);
                    this.imgRefreshNewAccount.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.imgRefreshNewAccount_MouseDown);
                    return;
                case 222:
                    this.grdNewSearch = ((System.Windows.Controls.Grid)(target));
                    return;
                case 223:
                    this.NewBorderForSearch = ((System.Windows.Controls.Border)(target));
                    this.NewBorderForSearch.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.NewBorderForSearch_MouseLeftButtonDown);
                    this.NewBorderForSearch.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.NewBorderForSearch_MouseRightButtonDown);
                    return;
                case 224:
                    this.NewtreeSearchBox = ((System.Windows.Controls.TextBox)(target));
                    this.NewtreeSearchBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.NewtreeSearchBox_TextChanged);
                    this.NewtreeSearchBox.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.NewtreeSearchBox_MouseRightButtonDown);
                    return;
                case 225:
                    this.NewSearchImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 226:
                    this.NewSearchCloseImage = ((System.Windows.Controls.Image)(target));
                    this.NewSearchCloseImage.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.NewSearchCloseImage_MouseDown);
                    this.NewSearchCloseImage.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.NewSearchCloseImage.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 227:
                    this.dkpNewAccountListViewSection = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 228:
                    this.grdSessionHeaders = ((System.Windows.Controls.Grid)(target));
                    return;
                case 229:
                    this.grdDateTimeColumn = ((System.Windows.Controls.Grid)(target));
                    this.grdDateTimeColumn.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grdDateTimeColumn_MouseDown);
                    this.grdDateTimeColumn.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.grdDateTimeColumn.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 230:
                    this.imgDateTimeSort = ((System.Windows.Controls.Image)(target));
                    return;
                case 231:
                    this.grdTopicColumn = ((System.Windows.Controls.Grid)(target));
                    this.grdTopicColumn.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grdTopicColumn_MouseDown);
                    return;
                case 232:
                    this.grdSessionType = ((System.Windows.Controls.Grid)(target));
                    this.grdSessionType.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grdSessionType_MouseDown);
                    this.grdSessionType.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.grdSessionType.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 233:
                    this.imgSessionTypeSort = ((System.Windows.Controls.Image)(target));
                    return;
                case 234:
                    this.grdCustomerColumn = ((System.Windows.Controls.Grid)(target));
                    this.grdCustomerColumn.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grdCustomerColumn_MouseDown);
                    return;
                case 235:
                    this.grdTechnicianColumn = ((System.Windows.Controls.Grid)(target));
                    this.grdTechnicianColumn.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.grdTechnicianColumn_MouseDown);
                    return;
                case 236:
                    this.HostListViewSessions = ((System.Windows.Controls.ListView)(target));
                    this.HostListViewSessions.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HostListView_PreviewMouseRightButtonDown);
                    return;
                case 237:
                    this.grdHistoryHeaders = ((System.Windows.Controls.Grid)(target));
                    return;
                case 238:
                    this.grdHistoryCustomerColumn = ((System.Windows.Controls.Grid)(target));
                    return;
                case 239:
                    this.grdHistorySessionType = ((System.Windows.Controls.Grid)(target));
                    return;
                case 240:
                    this.grdHistoryDateTimeColumn = ((System.Windows.Controls.Grid)(target));
                    return;
                case 241:
                    this.HostListViewHistory = ((System.Windows.Controls.ListView)(target));
                    this.HostListViewHistory.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HostListView_PreviewMouseRightButtonDown);
                    return;
                case 243:
                    this.grdFavoritesHeaders = ((System.Windows.Controls.Grid)(target));
                    return;
                case 244:
                    this.grdFavoritesCustomerColumn = ((System.Windows.Controls.Grid)(target));
                    return;
                case 245:
                    this.grdFavoritesLastConnectTimeColumn = ((System.Windows.Controls.Grid)(target));
                    return;
                case 246:
                    this.HostListViewFavorites = ((System.Windows.Controls.ListView)(target));
                    this.HostListViewFavorites.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.HostListView_PreviewMouseRightButtonDown);
                    return;
                case 248:
                    this.spSessionsEmptyList = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 249:
                    this.imgSessionsEmptyListImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 250:
                    this.lblSessionsEmptyListText = ((System.Windows.Controls.Label)(target));
                    return;
                case 251:
                    this.lblSessionsEmptyListText1 = ((System.Windows.Controls.Label)(target));
                    return;
                case 252:
                    this.spNoSearchResult = ((System.Windows.Controls.Grid)(target));
                    return;
                case 253:
                    this.lblNoSearchResultText = ((System.Windows.Controls.Label)(target));
                    return;
                case 254:
                    this.spHistoryEmptyList = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 255:
                    this.imgHistoryEmptyListImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 256:
                    this.lblHistoryEmptyListText = ((System.Windows.Controls.Label)(target));
                    return;
                case 257:
                    this.lblHistoryEmptyListText1 = ((System.Windows.Controls.Label)(target));
                    return;
                case 258:
                    this.spFavoritesEmptyList = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 259:
                    this.imgNewAccountEmptyListImage = ((System.Windows.Controls.Image)(target));
                    return;
                case 260:
                    this.lblFavoritesEmptyListText = ((System.Windows.Controls.Label)(target));
                    return;
                case 261:
                    this.lblFavoritesEmptyListText1 = ((System.Windows.Controls.Label)(target));
                    return;
                case 262:
                    this.PreferenceGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 263:
                    this.BackFromPreference = ((System.Windows.Controls.Image)(target));
                    this.BackFromPreference.MouseEnter += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseEnter);
                    this.BackFromPreference.MouseLeave += new System.Windows.Input.MouseEventHandler(this.BackFromPreference_MouseLeave);
                    this.BackFromPreference.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.BackFromPreference_MouseDown);
                    return;
                case 264:
                    this.ShowHidechkBox = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowHidechkBox.Checked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Checked);
                    this.ShowHidechkBox.Unchecked += new System.Windows.RoutedEventHandler(this.ShowHidechkBox_Unchecked);
                    return;
                case 265:
                    this.ShowNotifications = ((System.Windows.Controls.CheckBox)(target));
                    this.ShowNotifications.Checked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Checked);
                    this.ShowNotifications.Unchecked += new System.Windows.RoutedEventHandler(this.ShowNotifications_Unchecked);
                    this.ShowNotifications.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.ShowNotifications.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 266:
                    this.KeyCombination = ((System.Windows.Controls.CheckBox)(target));
                    this.KeyCombination.Checked += new System.Windows.RoutedEventHandler(this.KeyCombination_Checked);
                    this.KeyCombination.Unchecked += new System.Windows.RoutedEventHandler(this.KeyCombination_Unchecked);
                    this.KeyCombination.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.KeyCombination.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 267:
                    this.enableLanCombo = ((System.Windows.Controls.CheckBox)(target));
                    this.enableLanCombo.Checked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Checked);
                    this.enableLanCombo.Unchecked += new System.Windows.RoutedEventHandler(this.enableLanCombo_Unchecked);
                    this.enableLanCombo.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.enableLanCombo.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 268:
                    this.chkEnableUDP = ((System.Windows.Controls.CheckBox)(target));
                    this.chkEnableUDP.MouseEnter += new System.Windows.Input.MouseEventHandler(this.chkEnableUDP_MouseEnter);
                    this.chkEnableUDP.MouseLeave += new System.Windows.Input.MouseEventHandler(this.chkEnableUDP_MouseLeave);
                    this.chkEnableUDP.Checked += new System.Windows.RoutedEventHandler(this.chkEnableUDP_Checked);
                    this.chkEnableUDP.Unchecked += new System.Windows.RoutedEventHandler(this.chkEnableUDP_Unchecked);
                    return;
                case 269:
                    this.chkEnableAutoSessionRecording = ((System.Windows.Controls.CheckBox)(target));
                    this.chkEnableAutoSessionRecording.MouseEnter += new System.Windows.Input.MouseEventHandler(this.chkEnableAutoSessionRecording_MouseEnter);
                    this.chkEnableAutoSessionRecording.MouseLeave += new System.Windows.Input.MouseEventHandler(this.chkEnableAutoSessionRecording_MouseLeave);
                    this.chkEnableAutoSessionRecording.Checked += new System.Windows.RoutedEventHandler(this.chkEnableAutoSessionRecording_Checked);
                    this.chkEnableAutoSessionRecording.Unchecked += new System.Windows.RoutedEventHandler(this.chkEnableAutoSessionRecording_Unchecked);
                    return;
                case 270:
                    this.LockOnSessionEnd = ((System.Windows.Controls.CheckBox)(target));
                    this.LockOnSessionEnd.Checked += new System.Windows.RoutedEventHandler(this.LockOnSessionEnd_Checked);
                    this.LockOnSessionEnd.Unchecked += new System.Windows.RoutedEventHandler(this.LockOnSessionEnd_Unchecked);
                    this.LockOnSessionEnd.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.LockOnSessionEnd.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 271:
                    this.HWAcclr = ((System.Windows.Controls.CheckBox)(target));
                    this.HWAcclr.Checked += new System.Windows.RoutedEventHandler(this.HWAcclr_Checked);
                    this.HWAcclr.Unchecked += new System.Windows.RoutedEventHandler(this.HWAcclr_Unchecked);
                    this.HWAcclr.MouseEnter += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseEnter);
                    this.HWAcclr.MouseLeave += new System.Windows.Input.MouseEventHandler(this.removeWPCheck_MouseLeave);
                    return;
                case 272:
                    this.QualityComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.QualityComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.QualityComboBox_SelectionChanged);
                    this.QualityComboBox.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.QualityComboBox.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 273:
                    this.InActivityTimeOutHeader = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 274:
                    this.InactivitySlider = ((System.Windows.Controls.Slider)(target));
                    this.InactivitySlider.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.InactivitySlider_PreviewKeyDown);
                    this.InactivitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.InactivitySlider_ValueChanged);
                    return;
                case 275:
                    this.InactivityLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 276:
                    this.FeedbackGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 277:
                    this.FeedbackLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 278:
                    this.fbUsername1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 279:
                    this.fbUsername = ((System.Windows.Controls.TextBox)(target));
                    this.fbUsername.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
                    this.fbUsername.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbUsername_GotKeyboardFocus);
                    this.fbUsername.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbUsername_LostKeyboardFocus);
                    return;
                case 280:
                    this.fbContactNo1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 281:
                    this.fbContactNo = ((System.Windows.Controls.TextBox)(target));
                    this.fbContactNo.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbContactNo_GotKeyboardFocus);
                    this.fbContactNo.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbContactNo_LostKeyboardFocus);
                    this.fbContactNo.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.fbContactNo_PreviewTextInput);
                    return;
                case 282:
                    this.fbConnectionID1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 283:
                    this.fbConnectionID = ((System.Windows.Controls.TextBox)(target));
                    this.fbConnectionID.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbConnectionID_GotKeyboardFocus);
                    this.fbConnectionID.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbConnectionID_LostKeyboardFocus);
                    this.fbConnectionID.PreviewTextInput += new System.Windows.Input.TextCompositionEventHandler(this.fbConnectionID_PreviewTextInput);
                    return;
                case 284:
                    this.fbMsg1 = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 285:
                    this.fbMsg = ((System.Windows.Controls.TextBox)(target));
                    this.fbMsg.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.fbUsername_TextChanged);
                    this.fbMsg.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbMsg_GotKeyboardFocus);
                    this.fbMsg.LostKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.fbMsg_LostKeyboardFocus);
                    return;
                case 286:
                    this.FeedbackErrorLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 287:
                    this.fbSend = ((System.Windows.Controls.Button)(target));
                    this.fbSend.Click += new System.Windows.RoutedEventHandler(this.fbSend_Click);
                    this.fbSend.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.fbSend.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 288:
                    this.fbClose = ((System.Windows.Controls.Button)(target));
                    this.fbClose.Click += new System.Windows.RoutedEventHandler(this.fbClose_Click_1);
                    this.fbClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.fbClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 289:
                    this.LoadDynamicUserControl = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 290:
                    this.UpgradeGrid = ((System.Windows.Controls.Grid)(target));
                    this.UpgradeGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.UpgradeGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
                    this.UpgradeGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 291:
                    ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 292:
                    ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 293:
                    ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.StackPanel)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 294:
                    ((System.Windows.Controls.TextBlock)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.TextBlock)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 295:
                    this.Upgrade = ((System.Windows.Controls.Button)(target));
                    this.Upgrade.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
                    this.Upgrade.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    return;
                case 296:
                    this.FreeTrialWithoutConfigureGrid = ((System.Windows.Controls.Grid)(target));
                    this.FreeTrialWithoutConfigureGrid.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.FreeTrialWithoutConfigureGrid.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseLeave);
                    this.FreeTrialWithoutConfigureGrid.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 297:
                    ((System.Windows.Controls.Border)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.Border)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 298:
                    ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.Grid)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 299:
                    ((System.Windows.Controls.StackPanel)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    ((System.Windows.Controls.StackPanel)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 300:
                    this.FreeTrailText = ((System.Windows.Controls.TextBlock)(target));
                    this.FreeTrailText.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.FreeTrailText.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 301:
                    this.DaysText1 = ((System.Windows.Controls.TextBlock)(target));
                    this.DaysText1.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    this.DaysText1.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Upgrade_Click);
                    return;
                case 302:
                    this.Upgrade2 = ((System.Windows.Controls.Button)(target));
                    this.Upgrade2.Click += new System.Windows.RoutedEventHandler(this.Upgrade_Click);
                    this.Upgrade2.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Upgrade_MouseEnter);
                    return;
                case 303:
                    this.FilterWindow = ((System.Windows.Controls.StackPanel)(target));
                    this.FilterWindow.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.FilterWindow_MouseDown);
                    return;
                case 304:
                    this.ServiceQueueClose = ((System.Windows.Controls.Image)(target));
                    this.ServiceQueueClose.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.ServiceQueueClose.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.ServiceQueueClose.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.ServiceQueueClose_MouseLeftButtonDown);
                    return;
                case 305:
                    this.GroupCombo = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 306:
                    this.AssigneeCombo = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 307:
                    this.StatusCombo = ((System.Windows.Controls.ComboBox)(target));
                    return;
                case 308:
                    this.SQError = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 309:
                    this.SQWindowRefreshIcon = ((System.Windows.Controls.Image)(target));
                    this.SQWindowRefreshIcon.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.SQWindowRefreshIcon.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    this.SQWindowRefreshIcon.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.SQWindowRefreshIcon_MouseDown);
                    return;
                case 310:
                    this.View = ((System.Windows.Controls.Button)(target));
                    this.View.Click += new System.Windows.RoutedEventHandler(this.View_Click);
                    this.View.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.View.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 311:
                    this.Cancel = ((System.Windows.Controls.Button)(target));
                    this.Cancel.Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
                    this.Cancel.MouseEnter += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorHand);
                    this.Cancel.MouseLeave += new System.Windows.Input.MouseEventHandler(this.Mouse_CursorArrow);
                    return;
                case 312:
                    this.UsernameIntellisense = ((System.Windows.Controls.ListBox)(target));
                    this.UsernameIntellisense.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.UsernameIntellisense_SelectionChanged);
                    this.UsernameIntellisense.MouseEnter += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseEnter);
                    this.UsernameIntellisense.MouseLeave += new System.Windows.Input.MouseEventHandler(this.UsernameIntellisense_MouseLeave);
                    this.UsernameIntellisense.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.UsernameIntellisense_PreviewMouseLeftButtonDown);
                    return;
                case 313:
                    this.lblFadedStatus = ((System.Windows.Controls.TextBlock)(target));
                    this.lblFadedStatus.ToolTipOpening += new System.Windows.Controls.ToolTipEventHandler(this.Control_ToolTipOpening);
                    return;
                case 314:
                    this.InternetErrorMessage = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 315:
                    this.GroupsIntellisense = ((System.Windows.Controls.ListBox)(target));
                    return;
                case 316:
                    this.brdIsBusy = ((System.Windows.Controls.Border)(target));
                    return;
                case 317:
                    this.Load = ((System.Windows.Controls.Image)(target));
                    return;
                case 318:
                    this.grdLoading = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 319:
                    this.SignUpNowGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 320:
                    this.SignUpButton = ((System.Windows.Controls.Button)(target));
                    this.SignUpButton.Click += new System.Windows.RoutedEventHandler(this.SignUpButton_Click);
                    return;
                default:
                this._contentLoaded = true;
                break;
            }
        }
    }
}
