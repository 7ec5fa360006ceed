using Borgstrup.EditableTextBlock;
using CbtHook;
using Etier.IconHelper;
using GongSolutions.Wpf.DragDrop;
using Odyssey.Controls;
// using ObbeZa.Custom;
// using SupportCenter12.Functionality;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebSocketClient;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This function updates the remote folder list
        /// </summary>
        /// <param name="path"></param>
        /// <param name="wait"></param>
#if BROWSER_REPEATED_SLICE // repeats RefreshRemoteFolderListing of 012/WinFormsView/FileTransfer/Browser.xaml.cs
        private void RefreshRemoteFolderListing(String path, bool wait = false)
        {
            try
            {
                if (IsManualKeyBoardFocus == true)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    RightHeader.Text = path;
                    RightFolderList.Clear();
                });
                if (!path.EndsWith("\\"))
                    path = path + "\\";

                ListFiles(path, wait);
                try
                {
                    if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                    {
                        RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
                    }
                }
                catch (Exception) { }
                IsRenameCallMultipletime = false;
            }
            catch (SocketException socketEx)
            {
                if (!App.suiteLaunch)
                {
                    ClientPipe.WriteMessage("105" + "|" + "network break down");
                    RPCFTLog.WriteLogFile("network break down..." + socketEx.ToString());
                }

                Connectionestablished = false;
                UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                if (App.suiteLaunch == true && App.SuiteReconnect == false)
                {
                    if (SuiteReconnectionThread == null)
                    {
                        RPCFTLog.WriteLogFile("Suite Reconnection..." + socketEx.ToString());

                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if (SuiteReconnectionThread != null)
                        {
                            SuiteReconnectionThread.Start();
                        }
                    }
                    else
                    {
                        if (SuiteReconnectionThread.IsAlive == false)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + socketEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                }
            }
            catch (ObjectDisposedException disposeEx)
            {
                if (!App.suiteLaunch)
                {
                    ClientPipe.WriteMessage("105" + "|" + "network break down");
                    RPCFTLog.WriteLogFile("network break down..." + disposeEx.ToString());
                }

                Connectionestablished = false;
                UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);

                if (App.suiteLaunch == true && App.SuiteReconnect == false)
                {
                    if (SuiteReconnectionThread == null)
                    {
                        RPCFTLog.WriteLogFile("Suite Reconnection..." + disposeEx.ToString());
                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                        if (SuiteReconnectionThread != null)
                        {
                            SuiteReconnectionThread.Start();
                        }
                    }
                    else
                    {
                        if (SuiteReconnectionThread.IsAlive == false)
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection..." + disposeEx.ToString());
                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                            if (SuiteReconnectionThread != null)
                            {
                                SuiteReconnectionThread.Start();
                            }
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshRemoteFolderListing  " + exc.ToString());
            }

        }
#endif

        //Suite Reconnect
#if BROWSER_REPEATED_SLICE // repeats StartSuiteReconnection of 012/WinFormsView/FileTransfer/Browser.xaml.cs
        public async void StartSuiteReconnection()
        {
            if (App.suiteLaunch == true)
            {
                RPCFTLog.WriteLogFile("SuiteReconnect: true");
                App.SuiteReconnect = true;
                await Task.Run(() => initializeGeneralFlow(true));
            }
        }
#endif

        /// <summary>
        /// This function updates the local folder list
        /// </summary>
        /// <param name="path"></param>
        public void RefreshFolderListing(String path)
        {
            try
            {
                if (IsManualKeyBoardFocus == true)
                {
                    IsRenameCallMultipletime = true;
                    IsManualKeyBoardFocus = false;
                }
                LeftFolderList.Clear();

                int iDirCount = 0, iFileCount = 0;
                if (!path.EndsWith("\\"))
                {
                    path = path + "\\";
                }
                foreach (string dir in Directory.GetDirectories(path))
                {
                    string strDir = Path.Combine(path + "\\", dir);

                    System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(strDir);
                    if (((dirInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) == false)
                    {
                        string file = Path.GetFileName(dir);
                        FolderItem folderItem = new FolderItem();
                        folderItem.Folder = file;
                        folderItem.Path = strDir;
                        folderItem.isFolder = true;
                        folderItem.ModifiedDate = System.IO.File.GetLastWriteTime(dir).ToString();
                        folderItem.Image = IconReader.GetFolderIcon(strDir, IconReader.IconSize.Small, IconReader.FolderType.Closed);

                        if (!LeftFolderList.Where(FI => FI.Folder == file).Any())
                        {
                            LeftFolderList.Add(folderItem);
                        }

                        iDirCount++;
                    }
                }

                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(path);

                foreach (System.IO.FileInfo file in directory.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    FolderItem fitem = new FolderItem();
                    fitem.Folder = file.Name;
                    fitem.SizeInBytes = file.Length;
                    fitem.Size = file.Length.ToString();
                    fitem.isFolder = false;
                    fitem.ModifiedDate = file.LastWriteTime.ToString();
                    fitem.Image = IconReader.GetFileIcon(file.FullName, IconReader.IconSize.Small, false);
                    fitem.Path = file.FullName;

                    if (!LeftFolderList.Where(FI => FI.Folder == file.Name).Any())
                    {
                        LeftFolderList.Add(fitem);
                    }
                    iFileCount = iFileCount + 1;
                }
                if (iDirCount > 0)
                {
                    if (iFileCount > 0)
                    {
                        ItemsCountMessage = iDirCount + " " + global::ObbeZa.Properties.strings.Text_Folders + ", " + iFileCount + " " + global::ObbeZa.Properties.strings.Text_Files;
                    }
                    else
                    {
                        ItemsCountMessage = iDirCount + " " + global::ObbeZa.Properties.strings.Text_Folders;
                    }
                }
                else
                {
                    if (iFileCount > 0)
                    {
                        ItemsCountMessage = iFileCount + " " + global::ObbeZa.Properties.strings.Text_Files;
                    }
                    else
                    {
                        ItemsCountMessage = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
                    }

                }
                try
                {
                    if (LeftFolderListing != null && LeftFolderListing.Items.Count > 0)
                    {
                        LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[0]);
                    }
                }
                catch (Exception) { }
                IsRenameCallMultipletime = false;
            }
            catch (System.Exception e)
            {
                RPCFTLog.WriteLogFile("Exception in RefreshFolderListing  " + e.ToString());
            }

        }

        private void LeftFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LeftEdit = false;
            Mouse.OverrideCursor = Cursors.Wait;
            if (LeftFolderListing.SelectedItem != null)
            {
                FolderItem fitem = new FolderItem();
                fitem = LeftFolderListing.SelectedItem as FolderItem;

                if ((File.GetAttributes(fitem.Path) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    fitem.isFolder = true;
                }
                else
                {
                    fitem.isFolder = false;
                }

                if (fitem.isFolder == true)
                {
                    String path = (LeftFolderListing.SelectedItem as FolderItem).Path;
                    RPCConstants.LeftSourcePath = path;
                    EnumerateFolder(path);
                }
                else
                {
                    try
                    {
                        System.Diagnostics.Process.Start((LeftFolderListing.SelectedItem as FolderItem).Path);
                    }
                    catch (Exception)
                    {
                    }
                    RPCFTLog.WriteLogFile(fitem.Path + " is a file");
                }
            }
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void RightFolderListing_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RightEdit = false;
            Mouse.OverrideCursor = Cursors.Wait;
            if (!HostToViewer && !ViewerToHost)
            {
                if (RightFolderListing.SelectedItem != null)
                {
                    FolderItem fitem = new FolderItem();
                    fitem = RightFolderListing.SelectedItem as FolderItem;

                    if (fitem.isFolder == true)
                    {
                        String path = (RightFolderListing.SelectedItem as FolderItem).Path;
                        RPCConstants.RightSourcePath = path;
                        int retryAttempts = 0;
                        bool execute = false;

                        do
                        {
                            bool _socketconnected = SocketCommunication.GetInstance.CheckIfConnected();
                            if (_socketconnected == true)
                            {
                                execute = false;
                                Thread reconnectThread = new Thread(() => PopulateRemoteFolders(path));
                                reconnectThread.SetApartmentState(ApartmentState.STA);
                                reconnectThread.Start();
                            }
                            else
                            {
                                execute = true;
                                if (!App.suiteLaunch)
                                {
                                    ClientPipe.WriteMessage("105" + "|" + "network break down");
                                    RPCFTLog.WriteLogFile("network break down.....");
                                }
                                if (App.connType == FTType.TcpFileTransfer || App.connType == FTType.TcpAndWebSocketFileTransfer)
                                {
                                    if (handler != null)
                                    {
                                        handler.Shutdown(SocketShutdown.Both);
                                        handler.Close();
                                    }
                                }
                                else if (App.connType == FTType.WebSocketFileTransfer || App.connType == FTType.EncryptedWebSocketFileTransfer)
                                {
                                    if (webSock != null)
                                    {
                                        webSock.CloseConnection();
                                    }
                                }
                                Connectionestablished = false;
                                UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
                                bool _socketconnected_one = SocketCommunication.GetInstance.CheckIfConnected();
                                if (App.TestingLogEnable)
                                {
                                    RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + _socketconnected_one.ToString());
                                }
                                if (App.suiteLaunch == true && App.SuiteReconnect == false && _socketconnected_one == false)
                                {
                                    if (SuiteReconnectionThread == null)
                                    {
                                        RPCFTLog.WriteLogFile("Suite Reconnection...");
                                        SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                        if (SuiteReconnectionThread != null)
                                        {
                                            SuiteReconnectionThread.Start();
                                        }
                                    }
                                    else
                                    {
                                        if (SuiteReconnectionThread.IsAlive == false)
                                        {
                                            RPCFTLog.WriteLogFile("Suite reconnection...");
                                            SuiteReconnectionThread = new Thread(StartSuiteReconnection);
                                            if (SuiteReconnectionThread != null)
                                            {
                                                SuiteReconnectionThread.Start();
                                            }
                                        }
                                        else
                                        {
                                            RPCFTLog.WriteLogFile("Suite reconnection - Active");
                                        }
                                    }
                                }
                                if (ExecuteWithDelay(ref execute, ref retryAttempts))
                                {
                                    RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
                                    break;
                                }
                            }
                        }
                        while (execute == true);
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile(fitem.Path + " is a file");
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }
                }
            }
        }

        private void BreadcrumbBar_PathConversion(object sender, PathConversionEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation();

            animation.To = 100;
            animation.Duration = new Duration(new TimeSpan(0, 0, 2));
            animation.FillBehavior = FillBehavior.Stop;
        }

        private void bar_BreadcrumbItemDropDownOpened(object sender, BreadcrumbItemEventArgs e)
        {
        }

        private void bar_BreadcrumbRemoteItemDropDownOpened(object sender, BreadcrumbItemEventArgs e)
        {
        }

        private void RemoteFolderUp_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;

            UpdateProgress("");
            try
            {
                if (RightHeader.Text.ToString() != global::ObbeZa.Properties.strings.Header_Computer)
                {
                    String tempPath = RightHeader.Text.ToString().TrimEnd('\\');
                    String tempParentPath = String.Empty;
                    if (tempPath.Length > 2)
                    {
                        if (tempPath.LastIndexOf("\\") > 0)
                        {
                            tempParentPath = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
                        }
                        else
                        {
                            tempParentPath = "\\";
                        }
                    }
                    else
                    {
                        tempParentPath = "\\";
                    }

                    String renamedParentPath = String.Empty;
                    if (!tempParentPath.EndsWith("\\"))
                    {
                        renamedParentPath = tempParentPath + "\\";
                    }
                    else
                    {
                        renamedParentPath = tempParentPath;
                    }
                    if (renamedParentPath == "\\")
                    {
                        PopulateRemoteFolders(global::ObbeZa.Properties.strings.Header_Computer);
                    }
                    else
                    {
                        PopulateRemoteFolders(renamedParentPath);
                    }

                }
            }
            catch (System.Exception exc)
            {
                RPCFTLog.WriteLogFile("Exception in RemoteFolderUp_Click " + exc.ToString());
            }

            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }
        private void LeftBar_PathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
        }

        private void RightBar_PathChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {


        }

        private void LeftNewFolder_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;
                string strParentFolder = String.Empty;
                if (LeftCurrentContextItem != null)
                {
                    if (LeftCurrentContextItem.isFolder)
                    {
                        strParentFolder = LeftCurrentContextItem.Path.Substring(0, LeftCurrentContextItem.Path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
                    }
                    else
                    {
                        strParentFolder = LeftHeader.Text.ToString();
                    }
                }
                else
                {
                    strParentFolder = LeftHeader.Text.ToString();
                }
                if (string.IsNullOrEmpty(strParentFolder))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    App.IsWebSocket1Free = true;
                    return;
                }

                var newDirectory = CreateNewDirectory(strParentFolder);
                if (newDirectory != null)
                {
                    LeftCurrentContextItem = newDirectory;
                    LeftFolderListing.SelectedItem = LeftCurrentContextItem;
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
                    LeftFolderListing.UpdateLayout();
                    if (!SetCurrentItemInEditMode(true, sender))
                    {
                        RefreshFolderListing(RPCConstants.LeftSourcePath);
                    }
                    UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreatedsuccessfully + " : " + newDirectory.Path);
                }
            }
            catch (System.Exception exc)
            {
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Foldercreationfailed);
                RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + exc.ToString());
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }

        private void ListView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                LeftFolderListing.ScrollIntoView(e.NewItems[0]);
            }
        }

        private FolderItem CreateNewDirectory(string parentFolder)
        {
            var name = global::ObbeZa.Properties.strings.String_NewFolder;
            var counter = name;
            var path = counter;
            try
            {
                if (!Directory.Exists(parentFolder))
                {
                    return null;
                }
                path = Path.Combine(parentFolder, name);
                int n = 1;
                while (Directory.Exists(path))
                {
                    counter = string.Format("{0} {1}", name, n);
                    path = Path.Combine(parentFolder, counter);
                    n++;
                }

                Directory.CreateDirectory(path);
                var folderItem = new FolderItem();
                folderItem.Folder = counter;
                folderItem.Path = path;
                folderItem.Image = IconReader.GetFolderIcon(folderItem.Path, IconReader.IconSize.Small, IconReader.FolderType.Closed);
                folderItem.ModifiedDate = DateTime.Now.ToString();
                var tempItemSource = new ObservableCollection<FolderItem>();
                foreach (var v in LeftFolderListing.Items)
                {
                    tempItemSource.Add(v as FolderItem);
                }
                tempItemSource.Add(folderItem);
                LeftFolderListing.ItemsSource = tempItemSource;
                return folderItem;
            }
            catch (System.Exception exc)
            {
                RPCFTLog.WriteLogFile("Exeception in CreateNewDirectory  " + exc.ToString());
                UpdateProgress(global::ObbeZa.Properties.strings.Text_Thefolder + "  \"" + path + "\"  " + global::ObbeZa.Properties.strings.Text_couldnotbecreatedAccessisdenied);
            }

            return null;
        }

        private void LeftRename_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            Mouse.OverrideCursor = Cursors.Wait;
            if (LeftFolderListing.SelectedItem != null)
            {
                LeftCurrentContextItem = LeftFolderListing.SelectedItem as FolderItem;

                foreach (var v in FindVisualChildren<Borgstrup.EditableTextBlock.EditableTextBlock>(LeftFolderListing))
                {
                    if (v.Text == LeftCurrentContextItem.Folder)
                    {
                        if (!v.IsEditable)
                        {
                            break;
                        }
                        previousleftColumnWidth = LeftName.Width;
                        v.IsInEditMode = true;
                        _isFolderInRename = true;
                        if (LeftName.Width > v.ActualWidth + 30)
                        {
                            break;
                        }
                        LeftName.Width = v.ActualWidth + 30;
                        break;
                    }
                }
            }
            App.IsWebSocket1Free = true;
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return ((T)child);
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        private void LeftDelete_Click(object sender, RoutedEventArgs e)
        {
            App.IsWebSocket1Free = false;
            if (LeftFolderListing.SelectedItems != null && LeftFolderListing.SelectedItems.Count > 0 &&
                CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, 3, "CalvaBex") == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                int ErrorItemCount = 0;
                foreach (var selectedItem in LeftFolderListing.SelectedItems)
                {
                    LeftCurrentContextItem = selectedItem as FolderItem;
                    try
                    {
                        if (LeftCurrentContextItem.isFolder)
                        {

                            if (Directory.Exists(LeftCurrentContextItem.Path))
                            {
                                Directory.Delete(LeftCurrentContextItem.Path, true);
                            }
                        }
                        else if (File.Exists(LeftCurrentContextItem.Path))
                        {
                            File.Delete(LeftCurrentContextItem.Path);
                        }
                    }
                    catch (System.Exception exc)
                    {
                        ErrorItemCount++;
                        RPCFTLog.WriteLogFile("Exeception in LeftDelete_Click  " + exc.ToString());
                    }
                }
                if (ErrorItemCount > 0)
                {
                    if (ErrorItemCount == 1)
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile);
                    else
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles);
                }
                else
                {
                    if (LeftFolderListing.SelectedItems.Count > 1)
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_foldersfilesdeletedsucessfully);
                    else
                        UpdateProgress(global::ObbeZa.Properties.strings.Text_folderfiledeletedsucessfully);
                }
                RefreshFolderListing(RPCConstants.LeftSourcePath);
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            App.IsWebSocket1Free = true;
        }

        private void RightDelete_Click(object sender, RoutedEventArgs e)
        {
            RightClickDelete();
        }

        private void RightClickDelete()
        {
            App.IsWebSocket1Free = false;
            try
            {
                if (RightFolderListing.SelectedItems != null && RightFolderListing.SelectedItems.Count > 0 &&
                    CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, 3, "CalvaBex") == true)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    }), DispatcherPriority.ContextIdle);
                    int ErrorItemCount = 0;
                    bool optimizedDeleteSupport = false;
                    //Max Length Optimized Package supporting
                    string fileList = string.Empty;
                    int maxSize = 59400;
                    try
                    {
                        optimizedDeleteSupport = VersionCheckForOptimizedDeleteSupport();
                    }
                    catch (System.Exception exc)
                    {
                        RPCFTLog.WriteLogFile("Exception in RightDelete_Click - OptimizedDelete: " + exc.ToString());
                    }
                    foreach (var selectedItem in RightFolderListing.SelectedItems)
                    {

                        RightCurrentContextItem = selectedItem as FolderItem;


                        try
                        {


                            if (RightCurrentContextItem.isFolder)
                            {


                                if (RemoteDeleteFolderAsync(RightCurrentContextItem.Path) != 1)
                                {
                                    ErrorItemCount++;
                                }


                            }
                            else
                            {
                                //File delete operations
                                if (optimizedDeleteSupport)
                                {
                                    string selectedFile = RightCurrentContextItem.Path.ToString();
                                    string tempFilePackage = string.Empty;
                                    tempFilePackage = fileList + "|" + selectedFile;
                                    if (System.Text.Encoding.UTF8.GetBytes(tempFilePackage).Length > maxSize)
                                    {
                                        int returnValue = RemoteDeleteFileAsyncOptimized(fileList);
                                        fileList = string.Empty;
                                        fileList = fileList + "|" + selectedFile;
                                        if (returnValue != 1)
                                        {
                                            ErrorItemCount++;
                                        }
                                    }
                                    else
                                    {
                                        fileList = fileList + "|" + selectedFile;
                                    }
                                }
                                else
                                {
                                    if (RemoteDeleteFileAsync(RightCurrentContextItem.Path) != 1)
                                    {
                                        ErrorItemCount++;
                                    }
                                }
                            }
                        }
                        catch (System.Exception exc)
                        {
                            RPCFTLog.WriteLogFile("Exception in RightDelete_Click  " + exc.ToString());
                        }
                    }
                    //Delete operation for files when the file list size reached max/End of loop
                    if (optimizedDeleteSupport && (!string.IsNullOrEmpty(fileList)))
                    {
                        int returnValue = RemoteDeleteFileAsyncOptimized(fileList);
                        fileList = string.Empty;
                        if (returnValue != 1)
                        {
                            ErrorItemCount++;
                        }
                    }

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                    }), DispatcherPriority.ContextIdle);

                    if (ErrorItemCount > 0)
                    {
                        if (ErrorItemCount == 1)
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile);
                        else
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles);
                    }
                    else
                    {
                        if (RightFolderListing.SelectedItems.Count > 1)
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_foldersfilesdeletedsucessfully);
                        else
                            UpdateProgress(global::ObbeZa.Properties.strings.Text_folderfiledeletedsucessfully);
                    }
                    RefreshRemoteFolderListing(RPCConstants.RightSourcePath);
                }


                this.Dispatcher.Invoke((Action)(() =>
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                }), DispatcherPriority.ContextIdle);
            }
            catch (Exception exc)
            {
                RPCFTLog.WriteLogFile("Exception in RightClickDelete " + exc.ToString());
            }
            App.IsWebSocket1Free = true;
        }
    }


}
