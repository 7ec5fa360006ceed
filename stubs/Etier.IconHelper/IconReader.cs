// Stand-in for Etier.IconHelper (the CodeProject IconReader class), which no registry serves.
// Written from its callers in 012 and 014: shell icons for folders, drives, files and extensions through SHGetFileInfo.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Etier.IconHelper
{
    public static class IconReader
    {
        public enum IconSize { Large = 0, Small = 1 }
        public enum FolderType { Open = 0, Closed = 1 }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100, SHGFI_LARGEICON = 0x0, SHGFI_SMALLICON = 0x1, SHGFI_OPENICON = 0x2;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10, SHGFI_LINKOVERLAY = 0x8000;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10, FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private static Icon ShellIcon(string path, uint attributes, uint flags, IconSize size)
        {
            SHFILEINFO info = new SHFILEINFO();
            flags |= SHGFI_ICON | (size == IconSize.Small ? SHGFI_SMALLICON : SHGFI_LARGEICON);
            SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == IntPtr.Zero)
                return SystemIcons.WinLogo;
            Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }

        private static ImageSource ToImageSource(Icon icon)
        {
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }

        public static Icon GetDefaultFolderIcon(IconSize size)
        {
            return ShellIcon("folder", FILE_ATTRIBUTE_DIRECTORY, SHGFI_USEFILEATTRIBUTES, size);
        }

        public static Icon GetDefaultDriveIcon(IconSize size, string driveName = null, string driveType = null)
        {
            if (!string.IsNullOrEmpty(driveName))
                return ShellIcon(driveName, 0, 0, size);
            return ShellIcon(Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 3), 0, 0, size);
        }

        public static Icon IconFromExtension(string extension, IconSize size)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                extension = "." + extension;
            return ShellIcon("file" + extension, FILE_ATTRIBUTE_NORMAL, SHGFI_USEFILEATTRIBUTES, size);
        }

        public static ImageSource GetFolderIcon(string path, IconSize size, FolderType folderType)
        {
            uint flags = folderType == FolderType.Open ? SHGFI_OPENICON : 0;
            return ToImageSource(ShellIcon(path, FILE_ATTRIBUTE_DIRECTORY, flags, size));
        }

        public static ImageSource GetFileIcon(string path, IconSize size, bool linkOverlay)
        {
            uint flags = linkOverlay ? SHGFI_LINKOVERLAY : 0;
            return ToImageSource(ShellIcon(path, FILE_ATTRIBUTE_NORMAL, flags, size));
        }
    }
}
