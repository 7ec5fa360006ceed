using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GongSolutions.Wpf.DragDrop;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
    {
        private void PopulateRemoteFoldersOnlyListView(Odyssey.Controls.BreadcrumbItem Breadcrumbitem)
        {
            string current = Breadcrumbitem.BreadcrumbBar.PathFromBreadcrumbItem(Breadcrumbitem);
            string trace = Breadcrumbitem.TraceValue;
            RightFolderList.Clear();
            List<string> folderList = new List<string>();
            int folderCount = 0;
            int filesCount = 0;
            if (trace.Equals("Computer"))
            {
                if (ListFiles("\\", false))
                {
                    try
                    {

                        if (remoteFileList != null && remoteFileList.Count > 0)
                        {

                            foreach (FileAttributeStruct i in remoteFileList)
                            {
                                string name = i.name.ToString();
                                var FI = new FolderItem
                                {
                                    Folder = name,
                                    Path = name + "\\",
                                    isFolder = true
                                };
                                if (!string.IsNullOrEmpty(i.date.ToString()))
                                    FI.ModifiedDate = i.date.ToString();
                                if (name.Length < 3)
                                {
                                    ImageSource src;
                                    if (localIconCollection.ContainsKey("Drive"))
                                        src = localIconCollection["Drive"];
                                    else
                                    {
                                        src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                        localIconCollection.Add("Drive", src);
                                    }
                                    src.Freeze();
                                    FI.Image = src;
                                }
                                else
                                {
                                    ImageSource src;
                                    if (localIconCollection.ContainsKey("Drive"))
                                        src = localIconCollection["Drive"];
                                    else
                                    {
                                        src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                        localIconCollection.Add("Drive", src);
                                    }
                                    src.Freeze();
                                    FI.Image = src;
                                }
                                RightFolderList.Add(FI);
                                folderCount++;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("Exception in PopulateRemoteFolders  " + ex.ToString());
                    }
                }
            }
            else if (ListFiles(current, false))
            {
                RightFolderList.Clear();
                if (remoteFileList != null && remoteFileList.Count > 0)
                {
                    foreach (FileAttributeStruct stfileinfo in remoteFileList)
                    {
                        if (stfileinfo.type == 1)
                        {
                            string path = System.IO.Path.Combine(current + "\\", stfileinfo.name.ToString());
                            var FI = new FolderItem
                            {
                                Folder = stfileinfo.name.ToString(),
                                Path = path,
                                isFolder = true,
                                ModifiedDate = stfileinfo.date.ToString(),
                            };
                            ImageSource src;
                            if (localIconCollection.ContainsKey("Folder"))
                                src = localIconCollection["Folder"];
                            else
                            {
                                src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                localIconCollection.Add("Folder", src);
                            }
                            src.Freeze();
                            FI.Image = src;
                            RightFolderList.Add(FI);
                            folderCount += 1;
                        }
                        else if (stfileinfo.type == 0)
                        {
                            string path = System.IO.Path.Combine(current + "\\", stfileinfo.name.ToString());
                            var FI = new FolderItem
                            {
                                Folder = stfileinfo.name.ToString(),
                                ModifiedDate = stfileinfo.date.ToString(),
                            };
                            string extension;
                            try
                            {
                                extension = FI.Folder.Substring(FI.Folder.IndexOf("."));
                                ImageSource src;
                                if (localIconCollection.ContainsKey(extension))
                                    src = localIconCollection[extension];
                                else
                                {
                                    src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(extension, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                    localIconCollection.Add(extension, src);
                                }
                                src.Freeze();
                                FI.Image = src;
                            }
                            catch (Exception)
                            {
                                ImageSource src = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
                                src.Freeze();
                                FI.Image = src;
                            }
                            FI.SizeInBytes = stfileinfo.size;
                            FI.Size = stfileinfo.size.ToString();
                            FI.Path = path;
                            FI.isFolder = false;
                            RightFolderList.Add(FI);
                            filesCount += 1;
                        }
                    }
                }
            }
            if (folderCount > 0)
            {
                if (filesCount > 0)
                    RemoteItemCountDis.Text = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders + ", " + filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
                else
                    RemoteItemCountDis.Text = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders;
            }
            else if (filesCount > 0)
                RemoteItemCountDis.Text = filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
            else
                RemoteItemCountDis.Text = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
            try
            {
                if (RightFolderListing != null && RightFolderListing.Items.Count > 0)
                    RightFolderListing.ScrollIntoView(RightFolderListing.Items[0]);
            }
            catch (Exception) { }
        }
#if BROWSER_REPEATED_SLICE // repeats EnumerateFolder of 012/WinFormsView/FileTransfer/Browser.xaml.cs
        public void EnumerateFolder(string path)
        {
            int folderCount = 0;
            int filesCount = 0;
            var tempList = new ObservableCollection<FolderItem>();
            var folders = new ObservableCollection<FolderItem>();
            #region Assign Button Properties
            this.Dispatcher.Invoke(() =>
            {
                LocalHome.IsEnabled = true;
                LocalHome.Opacity = 1;
                LocalFolderUp.IsEnabled = true;
                LocalFolderUp.Opacity = 1;
                LeftTopPanelCreateNewFolderBtn.IsEnabled = true;
                LeftTopPanelCreateNewFolderBtn.Opacity = 1;
                LeftTopPanelDeleteBtn.IsEnabled = false;
                LeftTopPanelDeleteBtn.Opacity = 0.5;
            });
            #endregion
            try
            {
                LeftFolderList.Clear();
                LeftHeader.Text = path;
                RPCConstants.LeftSourcePath = LeftHeader.Text.Trim();

                IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
                WIN32_FIND_DATAW findData;
                IntPtr findHandle = INVALID_HANDLE_VALUE;

                try
                {
                    findHandle = FindFirstFileW(path + @"\*", out findData);
                    if (findHandle != INVALID_HANDLE_VALUE)
                    {
                        do
                        {
                            if (findData.cFileName == "." || findData.cFileName == "..")
                                continue;

                            string fullpath = path + (path.EndsWith(@"\") ? "" : @"\") + findData.cFileName;

                            var FI = new FolderItem();

                            if ((findData.dwFileAttributes & FileAttributes.Directory) != 0)
                            {
                                FI.Folder = findData.cFileName;
                                FI.Path = fullpath;
                                FI.isFolder = true;
                                ulong temp = (ulong)findData.ftLastWriteTime.dwHighDateTime;
                                temp = temp << 32;
                                FI.ModifiedDate = DateTime.FromFileTime((long)(temp + (uint)findData.ftLastWriteTime.dwLowDateTime)).ToString();
                                FI.Image = GetLocalFileImage(FI.DisplayName, 1);
                                folders.Add(FI);
                                folderCount++;
                            }
                            else
                            {
                                var FileName = new FolderItem();
                                FileName.Folder = findData.cFileName;
                                FileName.Image = GetLocalFileImage(findData.cFileName, 0);
                                FileName.Path = fullpath;
                                FileName.isFolder = false;
                                long Size = findData.nFileSizeLow;
                                if (findData.nFileSizeLow < 0)
                                {
                                    Size += 0x100000000;
                                }
                                if (findData.nFileSizeHigh > 0)
                                {
                                    Size += ((long)findData.nFileSizeHigh * 0x100000000);
                                }
                                FileName.Size = Size.ToString();
                                FileName.SizeInBytes = Size;
                                ulong timestamp = (ulong)findData.ftLastWriteTime.dwHighDateTime;
                                timestamp = timestamp << 32;
                                FileName.ModifiedDate = DateTime.FromFileTime((long)(timestamp + (uint)findData.ftLastWriteTime.dwLowDateTime)).ToString();
                                tempList.Add(FileName);
                                filesCount++;
                            }
                        }
                        while (FindNextFile(findHandle, out findData));
                    }
                    else
                    {
                        UpdateProgress(global::ObbeZa.Properties.strings.String_Donothavepermissiontoaccess + " " + path);
                    }
                }
                finally
                {
                    if (findHandle != INVALID_HANDLE_VALUE)
                        FindClose(findHandle);
                    LeftFolderList = new ObservableCollection<FolderItem>(folders.Union(tempList).ToList());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception in PopulateRemoteFolders  " + ex.ToString());
            }

            if (folderCount > 0)
            {
                if (filesCount > 0)
                    ItemsCountMessage = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders + ", " + filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
                else
                    ItemsCountMessage = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders;
            }
            else if (filesCount > 0)
                ItemsCountMessage = filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
            else
                ItemsCountMessage = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
            LeftFolderListing.SelectedItem = null;
        }
#endif
#if BROWSER_REPEATED_SLICE // repeats GetLocalFileImage of 012/WinFormsView/FileTransfer/Browser.xaml.cs
        private ImageSource GetLocalFileImage(string m_name, int nType)
        {
            try
            {
                ImageSource src;
                if (nType == 1)
                {
                    if (localIconCollection.ContainsKey("Folder"))
                        src = localIconCollection["Folder"];
                    else
                    {
                        src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        localIconCollection.Add("Folder", src);
                    }
                    src.Freeze();
                    return src;
                }
                else if (nType == 4)
                {
                    if (localIconCollection.ContainsKey("Drive"))
                        src = localIconCollection["Drive"];
                    else
                    {
                        src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        localIconCollection.Add("Drive", src);
                    }
                    src.Freeze();
                    return src;
                }
                else if (nType == 0)
                {
                    var extension = m_name.Substring(m_name.IndexOf("."));
                    if (localIconCollection.ContainsKey(extension))
                        src = localIconCollection[extension];
                    else
                    {
                        src = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(extension, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        localIconCollection.Add(extension, src);
                    }
                    src.Freeze();
                    return src;
                }
            }
            catch (Exception) { }
            {
                var src = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
                src.Freeze();
                return src;
            }
        }
#endif

#if BROWSER_REPEATED_SLICE // repeats PopulateFolders of 012/WinFormsView/FileTransfer/Browser.xaml.cs
        private void PopulateFolders(string item)
        {

            string path = item;
            string trace = item;
            LeftHeader.Text = item;
            RPCConstants.LeftSourcePath = LeftHeader.Text.Trim();
            SaveDirectory();
            LeftFolderList.Clear();
            int folderCount = 0;
            int filesCount = 0;
            if (trace.Equals("Computer"))
            {
                Browser.isInsideSpecialFolder = false;
                Browser.CurentPath = string.Empty;
                #region Assign Button Properties
                this.Dispatcher.Invoke(() =>
                {
                    LocalHome.IsEnabled = false;
                    LocalHome.Opacity = 0.5;
                    LocalFolderUp.IsEnabled = false;
                    LocalFolderUp.Opacity = 0.5;
                    LeftTopPanelCreateNewFolderBtn.Opacity = 0.5;
                    LeftTopPanelDeleteBtn.Opacity = 0.5;

                    LeftTopPanelCreateNewFolderBtn.IsEnabled = false;
                    LeftTopPanelDeleteBtn.IsEnabled = false;
                    viewerToHost.IsEnabled = false;
                });
                #endregion

                string specialFolderPath = string.Empty;
                string ShortcutName = string.Empty;
                try
                {
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    ShortcutName = specialFolderPath.TrimEnd(new char[] { '\\' }).Substring(specialFolderPath.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(specialFolderPath))
                    {

                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Desktop Shortcut exception: " + ex.Message);
                }
                try
                {
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    ShortcutName = specialFolderPath.TrimEnd(new char[] { '\\' }).Substring(specialFolderPath.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });

                    if (Directory.Exists(specialFolderPath))
                    {
                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Documents Shortcut exception: " + ex.Message);
                }
                try
                {
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    specialFolderPath = System.IO.Path.Combine(specialFolderPath, "Downloads");
                    ShortcutName = "Downloads";

                    if (Directory.Exists(specialFolderPath))
                    {
                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Downloads Shortcut exception: " + ex.Message);
                }
                try
                {
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    ShortcutName = specialFolderPath.TrimEnd(new char[] { '\\' }).Substring(specialFolderPath.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(specialFolderPath))
                    {
                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Music Shortcut exception: " + ex.Message);
                }
                try
                {

                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    ShortcutName = specialFolderPath.TrimEnd(new char[] { '\\' }).Substring(specialFolderPath.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(specialFolderPath))
                    {
                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Pictures Shortcut exception: " + ex.Message);
                }
                try
                {
                    specialFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    ShortcutName = specialFolderPath.TrimEnd(new char[] { '\\' }).Substring(specialFolderPath.TrimEnd(new char[] { '\\' }).LastIndexOf('\\')).Trim(new char[] { '\\' });
                    if (Directory.Exists(specialFolderPath))
                    {
                        var FI = new FolderItem();
                        FI.Folder = ShortcutName;
                        ImageSourceConverter c = new ImageSourceConverter();
                        FI.isFolder = true;
                        FI.Path = specialFolderPath;
                        FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(FI.Path).ToString();
                        if (!LeftFolderList.Where(x => x.Folder == ShortcutName).Any())
                            LeftFolderList.Add(FI);
                        App.specialFolderList.Add(FI);
                        folderCount++;
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Shortcut name: " + ShortcutName + " Path: " + specialFolderPath);
                    RPCFTLog.WriteLogFile("Videos Shortcut exception: " + ex.Message);
                }

                foreach (var driveInfo in System.IO.DriveInfo.GetDrives())
                {
                    if (driveInfo.DriveType != System.IO.DriveType.CDRom)
                    {
                        string dir = driveInfo.Name;
                        var FI = new FolderItem();
                        FI.Folder = dir;
                        FI.Path = dir;
                        FI.isFolder = true;
                        FI.Image = Etier.IconHelper.IconReader.GetFileIcon(FI.Path, Etier.IconHelper.IconReader.IconSize.Small, false);
                        if (!LeftFolderList.Where(x => x.Folder == dir).Any())
                            LeftFolderList.Add(FI);
                        folderCount++;
                    }
                }
            }
            else
            {
                if (App.specialFolderList.Count > 0)
                {
                    var vFolderItem = App.specialFolderList.Find(x => x.Folder == trace);
                    if (vFolderItem != null)
                    {
                        isInsideSpecialFolder = true;
                        path = Browser.CurentPath = vFolderItem.Path;

                    }
                    else if (System.IO.Directory.Exists(path + "\\"))
                    {
                        isInsideSpecialFolder = false;
                        if (!path.EndsWith("\\"))
                        {
                            Browser.CurentPath = path + "\\";
                        }
                        else
                            Browser.CurentPath = path;
                    }
                }
                try
                {
                    foreach (string item1 in System.IO.Directory.GetDirectories(Browser.CurentPath))
                    {
                        string item2 = string.Empty;
                        if (!path.EndsWith("\\"))
                            item2 = System.IO.Path.Combine(path + "\\", item1);
                        else
                            item2 = System.IO.Path.Combine(path, item1);
                        DirectoryInfo dir = new DirectoryInfo(item2);
                        if ((dir.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            string folder = System.IO.Path.GetFileName(item1);
                            var FI = new FolderItem();
                            FI.Folder = folder;
                            FI.Path = item2;
                            FI.isFolder = true;
                            FI.ModifiedDate = System.IO.File.GetLastWriteTime(item1).ToString();
                            try
                            {
                                FI.Image = Etier.IconHelper.IconReader.GetFolderIcon(item2, Etier.IconHelper.IconReader.IconSize.Small, Etier.IconHelper.IconReader.FolderType.Closed);
                            }
                            catch (Exception)
                            {


                            }
                            if (!LeftFolderList.Where(x => x.Folder == folder).Any())
                                LeftFolderList.Add(FI);
                            folderCount++;
                        }
                    }
                    DirectoryInfo di = new DirectoryInfo(Browser.CurentPath);
                    foreach (var file in di.GetFiles().Where(f => (f.Attributes & FileAttributes.Hidden) == 0))
                    {
                        var FI = new FolderItem();
                        FI.Folder = file.Name;
                        FI.isFolder = false;
                        FI.SizeInBytes = file.Length;
                        FI.Size = file.Length.ToString();
                        FI.ModifiedDate = System.IO.File.GetLastWriteTime(file.FullName).ToString();
                        ImageSourceConverter c = new ImageSourceConverter();
                        try
                        {
                            FI.Image = Etier.IconHelper.IconReader.GetFileIcon(file.FullName, Etier.IconHelper.IconReader.IconSize.Small, false);
                        }
                        catch (Exception) { }
                        FI.Path = file.FullName;
                        if (!LeftFolderList.Where(x => x.Folder == file.Name).Any())
                            LeftFolderList.Add(FI);
                        filesCount++;

                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception in PopulateRemoteFolders  " + ex.ToString());
                }
            }
            if (folderCount > 0)
            {
                if (filesCount > 0)
                    ItemsCountMessage = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders + ", " + filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
                else
                    ItemsCountMessage = folderCount + " " + global::ObbeZa.Properties.strings.Text_Folders;
            }
            else if (filesCount > 0)
                ItemsCountMessage = filesCount + " " + global::ObbeZa.Properties.strings.Text_Files;
            else
                ItemsCountMessage = global::ObbeZa.Properties.strings.Text_NoFilesorFolders;
            try
            {
                if (LeftFolderListing != null && LeftFolderListing.Items.Count > 0)
                    LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[0]);
            }
            catch (Exception) { }

        }
#endif
    }
}
