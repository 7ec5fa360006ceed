/*
 * Connects the file-transfer window's named visual elements to their event handlers and window
 * commands, all inside ConnectLayout. The fields hold the elements of four areas: the local and
 * remote file panes, the transfer queue and log, a command console, and the progress and
 * confirmation overlays. ConnectLayout reads every field it subscribes to, so those fields must be
 * set before it runs. Each subscription uses +=, so running it more than once attaches every
 * handler again, and each event would then invoke its handler once per run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Shell;

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, GongSolutions.Wpf.DragDrop.IDragSource, System.ComponentModel.INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Self-reference that ConnectLayout sets to this, so the window's own events are
        /// subscribed through it. It is null until ConnectLayout runs.
        /// </summary>
        internal FileTransferMainUI RPCFTViewer;
        /// <summary>
        /// Not referenced by ConnectLayout, so no handlers are wired to it here.
        /// </summary>
        internal TaskbarItemInfo FileTransferViewerTaskBarItemInfo;
        internal Border MainWindowBorder;
        internal Grid parentContainer;
        internal Grid ChromeWindowGrid;
        internal Image FTHeaderLogo;
        internal TextBlock FileTransferTitle;
        internal Button RestoreButton;
        internal Button MaximizeButton;
        internal Grid FTGrid;
        internal Grid NormalFT;
        internal TextBlock ReconnectionMessage;
        /// <summary>
        /// Local pane: the toolbar buttons below this point each sit next to the Border declared
        /// just before it.
        /// </summary>
        internal Grid Leftpanel;
        internal Image LocalComputer;
        internal TextBlock LocalComputerName;
        internal Grid LeftTopPanel;
        internal Border LocalHomebackBorder;
        internal Button LocalHome;
        internal Border LocalPreviousBorder;
        internal Button LocalFolderPrevious;
        internal Border LocalBackBorder;
        internal Button LocalFolderUp;
        /// <summary>
        /// Path combo box for the local side. ConnectLayout wires both typed keys and list
        /// selection on it, so it accepts two kinds of navigation input.
        /// </summary>
        internal ComboBox LeftHeader;
        internal Grid LeftTopTopbar;
        internal Border LocalNewFolderBorder;
        internal Button LeftTopPanelCreateNewFolderBtn;
        internal Border LocalDeleteborder;
        internal Button LeftTopPanelDeleteBtn;
        internal Border LocalRefreshborder;
        internal Button LocalRefresh;
        internal Button viewerToHost;
        /// <summary>
        /// DragSelectDataGrid is not a standard WPF control; its columns and context menu follow.
        /// </summary>
        internal DragSelectDataGrid LeftFolderListing;
        internal DataGridTemplateColumn LeftName;
        internal DataGridTemplateColumn sizecolumn;
        internal DataGridTemplateColumn lastModifiedColumn;
        /// <summary>
        /// ConnectLayout treats the first item of this menu as the local "new folder" entry and
        /// finds it by position, not by name.
        /// </summary>
        internal ContextMenu LeftListContextMenu;
        internal MenuItem LeftRename;
        internal Separator LeftSeparator;
        internal MenuItem LeftDelete;
        internal TextBlock LocalItemsCount;
        /// <summary>
        /// Remote pane, mirroring the local pane field for field, with one connect button added.
        /// </summary>
        internal Image RemoteComputer;
        /// <summary>
        /// Shares all four of its handlers with btnSession.
        /// </summary>
        internal Button btnConnect1;
        internal TextBlock RemoteComputerName;
        internal Grid RightTopPanel;
        internal Border RemoteHomeBorder;
        internal Button RemoteHome;
        internal Border RemotePreviousbutton;
        internal Button RemoteFoldePrevious;
        internal Border Remotebackbutton;
        internal Button RemoteFolderUp;
        internal ComboBox RightHeader;
        internal Grid RightTopTopbar;
        internal Border Remotecreatefolder;
        internal Button RightTopPanelCreateNewFolderBtn;
        internal Border RemoteDeleteBoreder;
        internal Button RightTopPanelDeleteBtn;
        internal Border RemoteRefreshborder;
        internal Button RemoteRefresh;
        internal Button hostToViewer;
        /// <summary>
        /// Remote counterpart of LeftFolderListing. The context menu's new-folder item is a named
        /// field here, unlike the local menu.
        /// </summary>
        internal DragSelectDataGrid RightFolderListing;
        internal DataGridTemplateColumn RightName;
        internal DataGridTemplateColumn RightSize;
        internal DataGridTemplateColumn RightDate;
        internal ContextMenu RightListContextMenu;
        internal MenuItem RightNewFolder;
        internal MenuItem RightRename;
        internal Separator Righteparator;
        internal MenuItem RightDelete;
        internal TextBlock RemoteItemCountDis;
        /// <summary>
        /// Transfer queue area: the list of jobs, the log text, and the size, time and job-count
        /// readouts.
        /// </summary>
        internal Grid MultipleFTQueGrid;
        internal ListView MultipleFTListView;
        internal TextBox LogBlock;
        internal Grid MultipleFTTimeLeftGrid;
        internal TextBlock MultipleFTSizeAndTimeLeft;
        internal TextBlock MultipleFTJobs;
        internal TextBlock MultipleFTFailedJobs;
        internal StackPanel CommentStack;
        internal Border StatusBorderThickness;
        /// <summary>
        /// ConnectLayout never subscribes to this image directly. It attaches handlers to the
        /// image's parent panel instead.
        /// </summary>
        internal Image StatusImagedown;
        internal Image StatusImageUp;
        internal Border CommentsThickness;
        internal TextBox Comments;
        internal StackPanel FTPrint;
        internal Image RemotePrintLogo;
        internal TextBlock Progress;
        internal Image SetupUAccessForNoHost;
        /// <summary>
        /// Command console area: header buttons, output box, input box, and a suggestion popup fed
        /// by CommandSuggestionList.
        /// </summary>
        internal Grid CommandLineGrid;
        internal DockPanel TitlePanel;
        internal Grid DockPanelGrid;
        internal Image FileTransferLogo;
        internal TextBlock HostName;
        internal Button btnSession;
        internal Button btnSave;
        internal Button btnConnect;
        internal Image btnImage;
        internal Grid CmdConnectingGrid;
        internal System.Windows.Controls.Label cmdconnectinglabel;
        internal Grid CMDGrid;
        internal ScrollViewer TextBoxScrollViewer;
        internal TextBox richTextBoxConsole;
        internal TextBox InputCommandTextBox;
        internal Popup CommandHistoryPopup;
        internal ListBox CommandSuggestionList;
        internal Button InputCommandbutton;
        internal Grid ConnectingGrid;
        internal System.Windows.Controls.Label connectinglabel;
        internal Grid ConnectingGridRequest;
        internal TextBlock Label;
        /// <summary>
        /// Progress overlay with a cancel button, followed by a Yes/No confirmation overlay.
        /// </summary>
        internal Grid FTProgress;
        internal Image ConfirmationLogo;
        internal System.Windows.Controls.Label headingLabel;
        internal TextBlock TransferredFilename;
        internal TextBlock TransferredFilename2;
        internal ProgressBar ProgressBarValue;
        internal TextBlock TransferredRate;
        internal Grid CancelGrid;
        internal Button Cancel;
        internal Grid ConfirmationGrid;
        internal TextBlock CancelConfirmation;
        internal Button Yes;
        internal Button No;

        /// <summary>
        /// Runs once per window, before any wired event can fire. Any field it dereferences that is
        /// still null throws NullReferenceException partway through and leaves the remaining
        /// handlers unattached.
        /// </summary>
        private void ConnectLayout()
        {
            // Assigned first, because every window-level subscription below goes through this
            // field.
            RPCFTViewer = this;
            RPCFTViewer.MouseDown += FileTransferMainUIWindow_MouseDown;
            RPCFTViewer.MouseLeftButtonDown += RPCFTViewer_MouseLeftButtonDown;
            RPCFTViewer.Loaded += RPCFTViewer_Loaded;
            RPCFTViewer.Closing += RPCFTViewer_Closing;
            RPCFTViewer.Closed += RPCFTViewer_Closed;
            RPCFTViewer.SizeChanged += RPCFTViewer_SizeChanged;
            RPCFTViewer.StateChanged += RPCFTViewer_StateChanged;

            // The four system commands share one CanExecute handler. A RoutedCommand that reaches
            // no CommandBinding reports CanExecute false, so any control bound to Close, Maximize,
            // Minimize or Restore stays disabled without these bindings.
            CommandBinding closeBinding = new CommandBinding(SystemCommands.CloseWindowCommand);
            closeBinding.CanExecute += CommandBinding_CanExecute;
            closeBinding.Executed += CommandBinding_Executed_Close;
            CommandBindings.Add(closeBinding);

            CommandBinding maximizeBinding = new CommandBinding(SystemCommands.MaximizeWindowCommand);
            maximizeBinding.CanExecute += CommandBinding_CanExecute;
            maximizeBinding.Executed += CommandBinding_Executed_Maximize;
            CommandBindings.Add(maximizeBinding);

            CommandBinding minimizeBinding = new CommandBinding(SystemCommands.MinimizeWindowCommand);
            minimizeBinding.CanExecute += CommandBinding_CanExecute;
            minimizeBinding.Executed += CommandBinding_Executed_Minimize;
            CommandBindings.Add(minimizeBinding);

            CommandBinding restoreBinding = new CommandBinding(SystemCommands.RestoreWindowCommand);
            restoreBinding.CanExecute += CommandBinding_CanExecute;
            restoreBinding.Executed += CommandBinding_Executed_Restore;
            CommandBindings.Add(restoreBinding);

            // One handler serves three text blocks: FileTransferTitle, LocalComputerName and
            // RemoteComputerName. It must work from the event's sender rather than a fixed
            // element.
            FileTransferTitle.ToolTipOpening += FileTransferTextBlock_ToolTipOpening;
            LocalComputerName.ToolTipOpening += FileTransferTextBlock_ToolTipOpening;

            // Toolbar buttons take five events each. Button marks MouseLeftButtonDown as handled
            // internally, so press and release are observed through the tunnelling Preview events,
            // which arrive before Click. Click is raised on release.
            LocalHome.Click += LocalHome_Click;
            LocalHome.MouseEnter += LocalHome_MouseEnter;
            LocalHome.MouseLeave += LocalHome_MouseLeave;
            LocalHome.PreviewMouseLeftButtonDown += LocalHome_PreviewMouseLeftButtonDown;
            LocalHome.PreviewMouseLeftButtonUp += LocalHome_PreviewMouseLeftButtonUp;

            LocalFolderPrevious.Click += LocalFolderPrevious_Click;
            LocalFolderPrevious.PreviewMouseLeftButtonDown += LocalFolderPrevious_PreviewMouseLeftButtonDown;
            LocalFolderPrevious.PreviewMouseLeftButtonUp += LocalFolderPrevious_PreviewMouseLeftButtonUp;
            LocalFolderPrevious.MouseEnter += LocalFolderPrevious_MouseEnter;
            LocalFolderPrevious.MouseLeave += LocalFolderPrevious_MouseLeave;

            LocalFolderUp.Click += LocalFolderUp_Click;
            LocalFolderUp.PreviewMouseLeftButtonDown += LocalFolderUp_PreviewMouseLeftButtonDown;
            LocalFolderUp.PreviewMouseLeftButtonUp += LocalFolderUp_PreviewMouseLeftButtonUp;
            LocalFolderUp.MouseEnter += LocalFolderUp_MouseEnter;
            LocalFolderUp.MouseLeave += LocalFolderUp_MouseLeave;

            // KeyDown fires only for keys the combo box has not already handled itself.
            LeftHeader.KeyDown += LeftHeader_KeyDown;
            LeftHeader.SelectionChanged += LeftHeader_SelectionChanged;

            LeftTopPanelCreateNewFolderBtn.Click += LeftTopPanelCreateNewFolderClick;
            LeftTopPanelCreateNewFolderBtn.MouseEnter += LeftTopPanelCreateNewFolderBtn_MouseEnter;
            LeftTopPanelCreateNewFolderBtn.MouseLeave += LeftTopPanelCreateNewFolderBtn_MouseLeave;
            LeftTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonDown += LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown;
            LeftTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonUp += LeftTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp;

            // The toolbar delete button and the LeftDelete menu item at 221 run the same handler.
            // A change to LeftDelete_Click affects both paths.
            LeftTopPanelDeleteBtn.Click += LeftDelete_Click;
            LeftTopPanelDeleteBtn.PreviewMouseLeftButtonDown += LeftTopPanelDeleteBtn_PreviewMouseLeftButtonDown;
            LeftTopPanelDeleteBtn.PreviewMouseLeftButtonUp += LeftTopPanelDeleteBtn_PreviewMouseLeftButtonUp;
            LeftTopPanelDeleteBtn.MouseEnter += LeftTopPanelDeleteBtn_MouseEnter;
            LeftTopPanelDeleteBtn.MouseLeave += LeftTopPanelDeleteBtn_MouseLeave;

            LocalRefresh.Click += LocalRefresh_Click;
            LocalRefresh.PreviewMouseLeftButtonDown += LocalRefresh_PreviewMouseLeftButtonDown;
            LocalRefresh.PreviewMouseLeftButtonUp += LocalRefresh_PreviewMouseLeftButtonUp;
            LocalRefresh.MouseEnter += LocalRefresh_MouseEnter;
            LocalRefresh.MouseLeave += LocalRefresh_MouseLeave;

            // viewerToHost and hostToViewer share one pair of enter/leave handlers. Each has its
            // own Click and PreviewKeyDown.
            viewerToHost.Click += ViewerToHost_Click;
            viewerToHost.MouseEnter += viewerToHost_MouseEnter_1;
            viewerToHost.MouseLeave += viewerToHost_MouseLeave_1;
            viewerToHost.PreviewKeyDown += viewerToHost_PreviewKeyDown;

            // Items[0] is cast with as, so an empty menu or a Separator in first place gives null.
            // The guard then skips the subscription silently. Reordering the menu in markup
            // changes which item gets LeftNewFolder_Click.
            MenuItem leftNewFolder = LeftListContextMenu.Items.Count > 0 ? LeftListContextMenu.Items[0] as MenuItem : null;
            if (leftNewFolder != null)
            {
                leftNewFolder.Click += LeftNewFolder_Click;
            }
            LeftRename.Click += LeftRename_Click;
            LeftDelete.Click += LeftDelete_Click;

            // btnConnect1 in the remote pane header and btnSession at 289 raise identical
            // handlers, so those handlers cannot tell the buttons apart except through sender.
            btnConnect1.Click += btnSession_Click;
            btnConnect1.MouseMove += btnSession_MouseMove;
            btnConnect1.MouseEnter += btnSession_MouseEnter;
            btnConnect1.MouseLeave += btnSession_MouseLeave;

            RemoteComputerName.ToolTipOpening += FileTransferTextBlock_ToolTipOpening;

            // Remote toolbar: same five-event pattern as the local side, with each event bound to
            // a Remote-named handler.
            RemoteHome.Click += RemoteHome_Click;
            RemoteHome.PreviewMouseLeftButtonDown += RemoteHome_PreviewMouseLeftButtonDown;
            RemoteHome.PreviewMouseLeftButtonUp += RemoteHome_PreviewMouseLeftButtonUp;
            RemoteHome.MouseEnter += RemoteHome_MouseEnter;
            RemoteHome.MouseLeave += RemoteHome_MouseLeave;

            // The field is spelled RemoteFoldePrevious while its handlers use
            // RemoteFolderPrevious. The field name has to match the markup name, not the handler
            // name.
            RemoteFoldePrevious.Click += RemoteFolderPrevious_Click;
            RemoteFoldePrevious.PreviewMouseLeftButtonDown += RemoteFolderPrevious_PreviewMouseLeftButtonDown;
            RemoteFoldePrevious.PreviewMouseLeftButtonUp += RemoteFolderPrevious_PreviewMouseLeftButtonUp;
            RemoteFoldePrevious.MouseEnter += RemoteFolderPrevious_MouseEnter;
            RemoteFoldePrevious.MouseLeave += RemoteFolderPrevious_MouseLeave;

            RemoteFolderUp.Click += RemoteFolderUp_Click;
            RemoteFolderUp.PreviewMouseLeftButtonDown += RemoteFolderUp_PreviewMouseLeftButtonDown;
            RemoteFolderUp.PreviewMouseLeftButtonUp += RemoteFolderUp_PreviewMouseLeftButtonUp;
            RemoteFolderUp.MouseEnter += RemoteFolderUp_MouseEnter;
            RemoteFolderUp.MouseLeave += RemoteFolderUp_MouseLeave;

            // Subscribed in the opposite order to LeftHeader. Both subscriptions are in place
            // before any event can reach the combo box, so the order has no effect here.
            RightHeader.SelectionChanged += RightHeader_SelectionChanged;
            RightHeader.KeyDown += RightHeader_KeyDown;

            RightTopPanelCreateNewFolderBtn.Click += RightTopPanelCreateNewFolderClick;
            RightTopPanelCreateNewFolderBtn.MouseEnter += RightTopPanelCreateNewFolderBtn_MouseEnter;
            RightTopPanelCreateNewFolderBtn.MouseLeave += RightTopPanelCreateNewFolderBtn_MouseLeave;
            RightTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonDown += RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonDown;
            RightTopPanelCreateNewFolderBtn.PreviewMouseLeftButtonUp += RightTopPanelCreateNewFolderBtn_PreviewMouseLeftButtonUp;

            // Shared with the RightDelete menu item at 276, as on the local side.
            RightTopPanelDeleteBtn.Click += RightDelete_Click;
            RightTopPanelDeleteBtn.PreviewMouseLeftButtonDown += RightTopPanelDeleteBtn_PreviewMouseLeftButtonDown;
            RightTopPanelDeleteBtn.PreviewMouseLeftButtonUp += RightTopPanelDeleteBtn_PreviewMouseLeftButtonUp;
            RightTopPanelDeleteBtn.MouseEnter += RightTopPanelDeleteBtn_MouseEnter;
            RightTopPanelDeleteBtn.MouseLeave += RightTopPanelDeleteBtn_MouseLeave;

            RemoteRefresh.Click += RemoteRefresh_Click;
            RemoteRefresh.MouseEnter += RemoteRefresh_MouseEnter;
            RemoteRefresh.MouseLeave += RemoteRefresh_MouseLeave;
            RemoteRefresh.PreviewMouseLeftButtonDown += RemoteRefresh_PreviewMouseLeftButtonDown;
            RemoteRefresh.PreviewMouseLeftButtonUp += RemoteRefresh_PreviewMouseLeftButtonUp;

            hostToViewer.Click += HostToViewer_Click;
            hostToViewer.MouseEnter += viewerToHost_MouseEnter_1;
            hostToViewer.MouseLeave += viewerToHost_MouseLeave_1;
            hostToViewer.PreviewKeyDown += hostToViewer_PreviewKeyDown;

            RightNewFolder.Click += RightNewFolder_Click;
            RightRename.Click += RightRename_Click;
            RightDelete.Click += RightDelete_Click;

            // Registered as the Preview variant, so it sees the wheel before the ListView's own
            // scrolling does.
            MultipleFTListView.PreviewMouseWheel += MultipleFTListView_PreviewMouseWheel;
            // Runs on every change to the log text, including changes made from code.
            LogBlock.TextChanged += LogBlock_TextChanged;

            // Parent is read at wiring time. If StatusImagedown is not directly inside a
            // StackPanel, the three handlers are never attached and nothing reports it. The leave
            // handler is viewerToHost_MouseLeave, not the _1 variant used by the transfer buttons.
            StackPanel statusPanel = StatusImagedown.Parent as StackPanel;
            if (statusPanel != null)
            {
                statusPanel.MouseLeftButtonDown += StatusImagedown_MouseDown;
                statusPanel.MouseEnter += StackPanel_MouseEnter;
                statusPanel.MouseLeave += viewerToHost_MouseLeave;
            }

            btnSession.Click += btnSession_Click;
            btnSession.MouseMove += btnSession_MouseMove;
            btnSession.MouseEnter += btnSession_MouseEnter;
            btnSession.MouseLeave += btnSession_MouseLeave;

            btnSave.Click += btnSave_Click;
            btnSave.MouseMove += btnSave_MouseMove;
            btnSave.MouseEnter += btnSave_MouseEnter;
            btnSave.MouseLeave += btnSave_MouseLeave;

            btnConnect.Click += btnConnect_Click;
            btnConnect.MouseEnter += btnConnect_MouseEnter;
            btnConnect.MouseLeave += btnConnect_MouseLeave;

            // Guarded because the grid may have no context menu. In that case ContextMenu_Opening
            // is simply never wired.
            if (CMDGrid.ContextMenu != null)
            {
                CMDGrid.ContextMenu.ContextMenuOpening += ContextMenu_Opening;
            }

            // Preview variant, so it runs before the console TextBox reacts to the right click.
            richTextBoxConsole.PreviewMouseRightButtonDown += richTextBoxConsole_PreviewMouseRightButtonDown;

            // PreviewKeyDown tunnels and runs before the TextBox processes a key. KeyDown bubbles
            // afterwards and only for keys the TextBox left unhandled. The two handlers therefore
            // see different sets of keys.
            InputCommandTextBox.KeyDown += InputCommandTextBox_KeyDown;
            InputCommandTextBox.PreviewKeyDown += InputCommandTextBox_PreviewKeyDown;
            InputCommandTextBox.SelectionChanged += InputCommandTextBox_SelectionChanged;
            // Focus and text-change handlers run alongside the key handlers, so typing raises
            // several of these handlers in turn.
            InputCommandTextBox.GotFocus += InputCommandTextBox_GotFocus;
            InputCommandTextBox.LostFocus += InputCommandTextBox_LostFocus;
            InputCommandTextBox.TextChanged += InputCommandTextBox_TextChanged;

            // Button-up on the suggestion list, which lives inside CommandHistoryPopup.
            CommandSuggestionList.MouseLeftButtonUp += CommandSuggestionList_MouseLeftButtonUp;

            InputCommandbutton.Click += InputCommandbutton_Click;
            InputCommandbutton.MouseEnter += InputCommandbutton_MouseEnter;
            InputCommandbutton.MouseLeave += InputCommandbutton_MouseLeave;

            // Cancel, Yes and No use the plain three-event pattern, with no Preview press/release
            // handlers.
            Cancel.Click += Cancel_Click;
            Cancel.MouseEnter += Cancel_MouseEnter;
            Cancel.MouseLeave += Cancel_MouseLeave;

            Yes.Click += Yes_Click;
            Yes.MouseEnter += Yes_MouseEnter;
            Yes.MouseLeave += Yes_MouseLeave;

            No.Click += No_Click;
            No.MouseEnter += No_MouseEnter;
            No.MouseLeave += No_MouseLeave;
        }
    }
}
