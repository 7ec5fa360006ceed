using GongSolutions.Wpf.DragDrop;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using Odyssey.Controls;
using Borgstrup.EditableTextBlock;
using WebSocketSharp;

namespace ObbeZa
{
    public partial class Browser : Window, System.ComponentModel.INotifyPropertyChanged, IDropTarget
    {
       
       

        private void StopFileTransfer()
        {
            if (HostToViewer)
            {
                App.H2VStop = true;
            }
            else if (ViewerToHost)
            {
                App.stopFT = true;
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
            {
                this.LeftTopPanel.IsHitTestVisible = true;
                this.RightTopPanel.IsHitTestVisible = true;
                this.LocalRefresh.IsHitTestVisible = true;
                this.RemoteRefresh.IsHitTestVisible = true;
                this.RightFolderListing.IsHitTestVisible = true;
                this.LeftFolderListing.IsHitTestVisible = true;
                
            });
            
        }
       
        
        private void LocalFolderUp_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UpdateProgress("");

            try
            {
                if (LeftHeader.Text != "Computer")
                {
                    string parent = LeftHeader.Text.TrimEnd('\\');
                    string pathToRefer = string.Empty;

                    if (parent.Length > 2)
                    {
                        if(parent.LastIndexOf(@"\") > 0)
                        {
                            pathToRefer = parent.Substring(0, parent.LastIndexOf(@"\"));
                        }
                        else
                        {
                            pathToRefer = @"\";
                        }
                    }
                    else
                    {
                        pathToRefer = @"\";
                    }

                    string upPath = string.Empty;

                    if (!pathToRefer.EndsWith(@"\"))
                    {
                        upPath = pathToRefer + @"\";
                    }
                    else
                    {
                        upPath = pathToRefer;
                    }
                    if (upPath == @"\")
                        PopulateFolders("Computer");
                    else
                        EnumerateFolder(upPath);
                }
                
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in LocalFolderUp_Click " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        
        

        private void RPCFTViewer_Activated(object sender, EventArgs e)
        {
            if (App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
            {
                this.MinHeight = 70;
                this.Height = 70;
                this.Width = 265;
                this.MinWidth = 265;
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.CanMinimize;

                FTDrag.Visibility = System.Windows.Visibility.Visible;
                NormalFT.Visibility = System.Windows.Visibility.Collapsed;
                ConnectingGrid.Visibility = System.Windows.Visibility.Collapsed;
                FTPrint.Visibility = System.Windows.Visibility.Collapsed;
                Rect workArea = SystemParameters.WorkArea;
                this.Left = workArea.Right - this.Width - 60;
                this.Top = (workArea.Bottom - this.Height);

                
            }
        }

        private void LaunchUI(object obj)
        {
            try
            {
                RPCFTLog.WriteLogFile("Launching InitializeSocketThread");
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in Launching UI " + e.ToString());
            }
        }

        private void InitializeSocketThread()
        {
            if (App.connType != 5)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                {
                    if (App.hostdesc != string.Empty)
                    {
                        HostName.Text = global::ObbeZa.Properties.strings.Title_FileTransfer + " : " + App.decodedhostdesc;
                    }
                });

                initializeSocket();
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate ()
                {
                    viewerToHost.IsEnabled = true;
                    hostToViewer.IsEnabled = true;
                    RemoteRefresh.Visibility = Visibility.Visible;
                    LeftTopPanel.IsHitTestVisible = true;
                    RightTopPanel.IsHitTestVisible = true;
                    LocalRefresh.IsHitTestVisible = true;
                    RemoteRefresh.IsHitTestVisible = true;
                    RightFolderListing.IsHitTestVisible = true;
                    LeftFolderListing.IsHitTestVisible = true;

                    viewerToHost.IsEnabled = false;
                    hostToViewer.IsEnabled = false;
                });
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (App.connType == 2 || App.connType == 4)
            {
                App.IsWebSocket1Free = false;
                Thread DummyThreadToAccess = new Thread(DummyThreadForWebsocket1);
                DummyThreadToAccess.Start();
            }
            InitializeSocketThread();
            App.IsWebSocket1Free = true;
        }

        public void DummyThreadForWebsocket1()
        {
            while (App.IsFTUIOpen)
            {
                if(App.IsWebSocket1Free)
                {
                    byte[] actionType = new byte[1];
                    actionType[0] = 0xAB;

                    SocketCommunication.GetInstance.Send(actionType, 1, 0);
                }

                if(App.TestingLogEnable)
                    RPCFTLog.WriteLogFile("IsWebSocket1Free : " + App.IsWebSocket1Free.ToString());

                Thread.Sleep(5 * 60 * 1000);
            }
        }

        private void CommentArrow_Click(object sender, RoutedEventArgs e)
        {
            if (Comments.Visibility == System.Windows.Visibility.Visible)
            {
                Comments.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                Comments.Visibility = System.Windows.Visibility.Visible;
            }
        }
      
        private void RightBar_SelectedBreadcrumbChanged(object sender, RoutedEventArgs e)
        {
            try
            {

                var breadcrumbBar = e.Source as BreadcrumbBar;
                var bbItem = breadcrumbBar.SelectedBreadcrumb;

                RPCConstants.RightSourcePath = breadcrumbBar.PathFromBreadcrumbItem(bbItem);

                if (RPCConstants.RightSourcePath == "Computer" && RightListingCache.ContainsKey(RPCConstants.RightSourcePath))
                {
                    RightFolderList.Clear();
                    foreach (string value in RightListingCache[RPCConstants.RightSourcePath])
                    {
                        string[] items = value.Split('|');
                        if (items.Count() == 3)
                        {
                            FolderItem fItem = new FolderItem();
                            fItem.Folder = items[0];
                            fItem.Path = items[1];
                            if (items[2] != "NA")
                            {
                                fItem.ModifiedDate = items[2];
                            }
                            fItem.isFolder = true;
                            RightFolderList.Add(fItem);
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
        }

        private void StatusImagedown_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Comments.Visibility == System.Windows.Visibility.Visible)
            {
                StatusImagedown.Visibility = System.Windows.Visibility.Visible;
                StatusImageUp.Visibility = System.Windows.Visibility.Collapsed;
                Comments.Visibility = System.Windows.Visibility.Collapsed;
                CommentsThickness.BorderThickness = new Thickness(0, 0, 0, 1);
            }
            else
            {
                CommentsThickness.BorderThickness = new Thickness(0, 1, 0, 1);
                Comments.Visibility = System.Windows.Visibility.Visible;
                StatusImageUp.Visibility = System.Windows.Visibility.Visible;
                StatusImagedown.Visibility = System.Windows.Visibility.Collapsed;
                
            }
           
        }

        private void EditableTextBlock_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsRenameCallMultipletime)
                RemoteRename(sender);
            RightName.Width = 140;
        }
        
        private void EditableTextBlock_LostKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
            if(!IsRenameCallMultipletime)
                LocalRename(sender);
            RightName.Width = 140;
        }
        
        private void RPCFTViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RPCFTLog.WriteLogFile("Start Closing");

            if (!App.stopFT)
            {
                if (ViewerToHost || HostToViewer) //Abort File Transfer
                {
                    Window parentWindow = null;
                    if(!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                    {
                        parentWindow = this;
                    }
                    if (CommonUtilityFunctions.ShowMsgBox(parentWindow, global::ObbeZa.Properties.strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer,
                        (int)CBTHook.MessageBoxType.MBOK_MBCANCEL_MBICONQUESTION, "") == true)
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        PrepareClose();
                        UserClose();
                    }
                    else
                    {
                        e.Cancel = true;
                    }

                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    PrepareClose();
                    UserClose();
                }
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                PrepareClose();
                UserClose();
            }
            RPCFTLog.WriteLogFile("end Closing");
        }

        private void PrepareClose()
        {
            App.IsFTUIOpen = false;
            SaveDirectory();
			#region [Suite]
            if (VersionCheckForSessionId() >= 0)
            {
                if (App.suiteLaunch)
                {
                    UpdateSessionEndTime(false);
                }
            }
			#endregion
        }

        private void RightBar_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        [DllImport("kernel32.dll")]
        static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
#if BROWSER_REPEATED_SLICE // repeats the nested OSVERSIONINFOEX of 012/ZALLETRO/RDP_FT_ViewerAPP/Browser.xaml.cs
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]   //Maintenance string for PSS usage
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }
#endif

        public static string GetOSName()
        {
            string os = "UNKNOWN";
            OSVERSIONINFOEX osVersionInfo;
            osVersionInfo = new OSVERSIONINFOEX();

            OperatingSystem osInfo = Environment.OSVersion;
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception)
            {
            }

            #region /* All Windows OS Versions*/
            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        switch (osInfo.Version.Minor)
                        {
                            case 0:
                                os = "Windows 95";
                                break;
                            case 10:
                                if (osInfo.Version.Revision.ToString() == "2222A")
                                    os = "Windows 98 Second Edition";
                                else
                                    os = "Windows 98";
                                break;
                            case 90:
                                os = "Windows Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (osInfo.Version.Major)
                        {
                            case 3:
                                os = "Windows NT 3.51";
                                break;
                            case 4:
                                os = "Windows NT 4.0";
                                break;
                            case 5:
                                if (osInfo.Version.Minor == 0)
                                    os = "Windows 2000";
                                else if (osInfo.Version.Minor == 1)
                                    os = "Windows XP";
                                else if (osInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            os = "Windows Server 2003";
                                        }
                                        else
                                        {
                                            os = "Windows XP";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        os = "Windows XP";
                                    }
                                }
                                break;
                            case 6:
                                if (osInfo.Version.Minor == 0)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            os = "Windows Server 2008";
                                        }
                                        else
                                        {
                                            os = "Windows Vista";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        os = "Windows Vista";
                                    }
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            os = "Windows Server 2008 R2";
                                        }
                                        else
                                        {
                                            os = "Windows 7";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        os = "Windows 7";
                                    }
                                }
                                else if (osInfo.Version.Minor == 2)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            os = "Windows Server 2012";
                                        }
                                        else
                                        {
                                            os = "Windows 8";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        os = "Windows 8";
                                    }
                                }
                                else if (osInfo.Version.Minor == 3)
                                {
                                    try
                                    {
                                        if (osVersionInfo.wProductType == 3)
                                        {
                                            os = "Windows Server 2012 R2";
                                        }
                                        else
                                        {
                                            os = "Windows 8.1";
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        os = "Windows 8.1";
                                    }
                                }
                                break;
                            case 10:
                                os = "Windows 10";
                                break;
                        }
                        break;
                    }
            }
            #endregion

            return os;
        }

        private void LeftHeader_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (LeftHeader.Text.ToString().ToLower().Trim() != "computer"
                    && LeftHeader.Text.ToString().Trim() != @"\")
                {
                    if(!File.Exists(LeftHeader.Text.ToString()))
                    {
                        if (Directory.Exists(LeftHeader.Text.ToString()))
                        {
                            EnumerateFolder(LeftHeader.Text.ToString());
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedLocalPathdoesnotexist,
                                (int)CBTHook.MessageBoxType.MB_SYSTEMMODAL_MBOK_MBICONINFORMATION, "");
                            if (!string.IsNullOrEmpty(RPCConstants.LeftSourcePath) && RPCConstants.LeftSourcePath != @"\")
                            {
                                LeftHeader.Text = RPCConstants.LeftSourcePath;
                            }
                            else
                            {
                                LeftHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                            }
                        }
                    }
                }
                else
                {
                    PopulateFolders("Computer");
                }
            }
        }
        
        private void RightHeader_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                App.IsWebSocket1Free = false;

                try
                {
                    if (RightHeader.Text.ToString().Trim() != @"\"
                        && RightHeader.Text.ToString().ToLower().Trim() != "computer")
                    {
                        byte[] actionType = new byte[1];
                        actionType[0] = 0x38;

                        byte[] remoteFilepath = System.Text.Encoding.UTF8.GetBytes(RightHeader.Text.ToString());
                        byte[] remoteFilepathLength = BitConverter.GetBytes((int)remoteFilepath.Length);

                        SocketCommunication.GetInstance.Send(actionType, 1, 0);
                        SocketCommunication.GetInstance.Send(remoteFilepathLength, 4, 0);
                        SocketCommunication.GetInstance.Send(remoteFilepath, remoteFilepath.Length, 0);

                        byte[] response = new byte[4];
                        SocketCommunication.GetInstance.Receive(ref response, 4, 0, 0);
                        int result = BitConverter.ToInt32(response, 0);

                        if (result == 57)
                        {
                            PopulateRemoteFolders(RightHeader.Text.ToString());
                        }
                        else if(result == 58)
                        {
                            String resultStr = Path.GetDirectoryName(RightHeader.Text.ToString());
                            RightHeader.Text = resultStr;
                            PopulateRemoteFolders(resultStr);
                        }
                        else
                        {
                            CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_SpecifiedRemotePathdoesnotexist, 
                                (int)CBTHook.MessageBoxType.MB_SYSTEMMODAL_MBOK_MBICONINFORMATION, "");
                            if (!string.IsNullOrEmpty(RPCConstants.RightSourcePath) && RPCConstants.RightSourcePath != @"\")
                            {
                                RightHeader.Text = RPCConstants.RightSourcePath;
                            }
                            else
                            {
                                RightHeader.Text = global::ObbeZa.Properties.strings.Header_Computer;
                            }
                        }
                    }
                    else
                    {
                        PopulateRemoteFolders("Computer");
                    }
                }
                catch (SocketException sockEx)
                {
                    RPCFTLog.WriteLogFile("Error on remote path validation: " + sockEx.Message);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception on remote path validation: " + ex.Message);
                }

                App.IsWebSocket1Free = true;
            }
        }

        private void LeftHeaderSort_Click(object sender, RoutedEventArgs e)
        {
        }

        private void V2HDragDropClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewerToHost || HostToViewer) //Abort File Transfer
            {
                Window parentWindow = null;
                if (!App.dragAndDrop && !App.CopyAndPaste && !App.H2VCopyAndPaste)
                {
                    parentWindow = this;
                }
                if (CommonUtilityFunctions.ShowMsgBox(parentWindow, global::ObbeZa.Properties.strings.Messagr_FiletransferisinprogressDoyouwanttoabortFileTransfer,
                    (int)CBTHook.MessageBoxType.MBOK_MBCANCEL_MBICONQUESTION, "") == true)
                {
                    RPCFTLog.WriteLogFile("V2H Drag and Drop aborted by user");
                    App.stopFT = true;
                    if (App.connType == 1 || App.connType == 3)
                    {
                        if (LANSecondSocket != null && LANSecondSocket.Connected)
                        {
                            byte[] actionType = new byte[1];
                            actionType[0] = 0x2D;
                            LANSecondSocket.Send(actionType, 1, SocketFlags.None);

                            RPCFTLog.WriteLogFile("LAN: H2V FileTransfer aborted by user");
                        }
                    }
                    else if(App.connType == 2 || App.connType == 4)
                    {
                        if (webSock != null && webSock.isConnected)
                        {
                            webSock.SendData(0x2D.ToString());

                            RPCFTLog.WriteLogFile("WS: H2V FileTransfer aborted by user");
                        }
                    }
                    if (!SocketCommunication.GetInstance.CheckIfConnected())
                    {
                        if (ft != null)
                        {
                            ft.AbortThread();
                            UpdateButtonVisibility();
                        }

                    }

                    UserClose();
                }
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                UserClose();
            }
        }

        private void viewerToHost_MouseEnter(object sender, MouseEventArgs e)
        {
            LocalNewFolderBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void viewerToHost_MouseLeave(object sender, MouseEventArgs e)
        {
            LocalNewFolderBorder.Background = System.Windows.Media.Brushes.White;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LeftHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void LeftHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RightHeader_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.IBeam;
        }

        private void RightHeader_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        
        private void MaximizeFT_Click(object sender, RoutedEventArgs e)
        {
            if(this.WindowState == WindowState.Normal)
            {
                this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight - 8;
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
        }

        private void LeftTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {

            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                string tag = LeftHeader.Text;

                if (string.IsNullOrEmpty(tag))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    return;
                }
                FolderItem newItem = CreateNewDirectory(tag);
                if (newItem != null)
                {
                    LeftFolderListing.SelectedItem = newItem;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    LeftFolderListing.UpdateLayout();


                    if(!SetCurrentItemInEditMode(true, sender))
                    {
                        RefreshFolderListing(RPCConstants.LeftSourcePath);
                    }
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newItem.Path);
                }

            }
            catch (Exception ex)
            {
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreationfailed);
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;

        }

        private void RightTopPanelCreateNewFolderClick(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;

            waitBeforeClose = true;
            try
            {
                string tag = RightHeader.Text;
                if (string.IsNullOrEmpty(tag))
                {
                    waitBeforeClose = false;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    App.IsWebSocket1Free = true;
                    return;
                }

                if (!tag.EndsWith("\\"))
                {
                    tag += @"\";
                }

                string newName = RemoteNewFolderForAsync(tag);
                RefreshRemoteFolderListing(RightHeader.Text.ToString(), false);
                RPCFTLog.WriteLogFile("remote new folder name: " + newName);
                FolderItem createdFolder = new FolderItem();
                createdFolder = RightFolderList.Cast<FolderItem>().ToList().Where(x => x.Path == newName).First();
                RPCFTLog.WriteLogFile("remote new folder name: " + createdFolder.Folder + " path: " + createdFolder.Path + " displayName: " + createdFolder.DisplayName);
                RightFolderListing.SelectedItem = createdFolder;
                RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
                RightFolderListing.UpdateLayout();

                SetCurrentRightItemInEditMode(true, sender);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exeception in new folder creation  " + ex.ToString());
            }
            waitBeforeClose = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }
        
        private bool ChkWriteAccessforFolder(string folderPath)
        {
            try
            {
                Directory.GetAccessControl(folderPath);
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private void GridViewNameColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 147)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 147;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void GridViewSizeColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 70)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 70;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void GridViewLMDColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 140)
                {
                    e.Handled = true;
                    ((GridViewColumnHeader)sender).Column.Width = 140;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void OnMouseLeaveOnTextBox(object sender, MouseEventArgs e)
        {
            EditableTextBlock obj = (EditableTextBlock)sender;
            if (obj != null)
            {
                if (obj.IsKeyboardFocusWithin)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    IsFolderAndFileInEditMode = false;
                }
            }
        }

        private void OnMouseEnterOnTextBox(object sender, MouseEventArgs e)
        {
            EditableTextBlock obj = (EditableTextBlock)sender;
            if (obj != null)
            {
                if (obj.IsKeyboardFocusWithin)
                {
                    Mouse.OverrideCursor = Cursors.IBeam;

                    IsFolderAndFileInEditMode = true;
                }
            }
        }

        private void RightFolderListing_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition((UIElement)sender);

            HitTestResult result = VisualTreeHelper.HitTest(RightFolderListing, pt);

            ListBoxItem _item = VisualHelperClass.GetParentOfType<ListBoxItem>(result.VisualHit);
            GridViewColumnHeader _header = VisualHelperClass.GetParentOfType<GridViewColumnHeader>(result.VisualHit);

            IsRightClickOnheader = false;
            if (_item == null && _header != null)
            {
                IsRightClickOnheader = true;
            }

            if (_isFolderInRename)
            {
                RightName.Width = previousRightColumnWidth;
                _isFolderInRename = false;
            }
        }

        private void LeftFolderListing_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition((UIElement)sender);

            HitTestResult result = VisualTreeHelper.HitTest(LeftFolderListing, pt);

            ListBoxItem _item = VisualHelperClass.GetParentOfType<ListBoxItem>(result.VisualHit);
            GridViewColumnHeader _header = VisualHelperClass.GetParentOfType<GridViewColumnHeader>(result.VisualHit);

            IsRightClickOnheader = false;
            if (_item == null && _header != null)
            {
                IsRightClickOnheader = true;
            }

            if (_isFolderInRename)
            {
                LeftName.Width = previousleftColumnWidth;
                _isFolderInRename = false;
            }
        }

        private void RPCFTViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double _newNameWidth = this.Width / 4.85;
                NameWidth = _newNameWidth;
                RPCFTLog.WriteLogFile("NameWidth - [" + NameWidth + "]");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ RPCFTViewer_SizeChanged [" + ex.ToString() + "]");
            }
        }

        private void LocalHome_MouseEnter(object sender, MouseEventArgs e)
        {
            LocalHomebackBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            LocalHome.BorderBrush = System.Windows.Media.Brushes.LightGray;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalHome_MouseLeave(object sender, MouseEventArgs e)
        {
            LocalHomebackBorder.Background = System.Windows.Media.Brushes.White;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalFolderUp_MouseEnter(object sender, MouseEventArgs e)
        {
            LocalBackBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            LocalFolderUp.BorderBrush = System.Windows.Media.Brushes.LightGray;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }

            if (Mouse.OverrideCursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void LocalFolderUp_MouseLeave(object sender, MouseEventArgs e)
        {
            LocalBackBorder.Background = System.Windows.Media.Brushes.White;
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private void LocalRefresh_MouseEnter(object sender, MouseEventArgs e)
        {
            LocalRefreshborder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#dff0fe"));
            LocalRefreshborder.BorderBrush = System.Windows.Media.Brushes.LightGray;

            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        

    }
}
