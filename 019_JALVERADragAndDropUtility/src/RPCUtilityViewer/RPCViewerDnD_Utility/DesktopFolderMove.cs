/*
 * Moves a desktop icon whose label matches a name to a position stored in RPCSettings.ini, by
 * messaging the shell's desktop list view from outside its process. The stored point leads to a
 * move only when it lies outside the primary screen. The method finds the SysListView32 window,
 * opens its owning process and reserves a 4096-byte buffer there. For each item it writes an
 * LVITEM into that buffer, has the list view fill in the label, and reads the label back. Matching
 * items get LVM_SETITEMPOSITION, and finally releases the buffer and the handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace ZalleRix
{
    class DesktopFolderMove
    {
        // PROCESS_VM_OPERATION (0x00000008) - Required to perform an operation on the address space of a process (see VirtualProtectEx and WriteProcessMemory)
        // PROCESS_VM_READ (0x00000010) - Required to read memory in a process using ReadProcessMemory
        // PROCESS_VM_WRITE (0x00000020) - Required to write to memory in a process using WriteProcessMemory
        private const uint LVM_FIRST = 0x1000U;
        private const uint LVM_GETITEMCOUNT = LVM_FIRST + 4;
        /// <summary>
        /// Same value as LVM_FIRST + 75, the wide-character item query.
        /// </summary>
        private const uint LVM_GETITEMW = 0x1000 + 75;
        private const uint LVM_GETITEMPOSITION = LVM_FIRST + 16;
        private const uint LVM_SETITEMPOSITION = LVM_FIRST + 15;
        private const uint PROCESS_VM_OPERATION = 0x00000008;
        private const uint PROCESS_VM_READ = 0x00000010;
        private const uint PROCESS_VM_WRITE = 0x00000020;
        /// <summary>
        /// Allocation and release flags for the remote buffer in VirtualAllocEx and VirtualFreeEx.
        /// </summary>
        private const uint MEM_COMMIT = 0x00001000;
        private const uint MEM_RELEASE = 0x00008000;
        private const uint MEM_RESERVE = 0x00002000;
        private const uint PAGE_READWRITE = 4;
        /// <summary>
        /// Asks the list view to fill in only the label, through pszText and cchTextMax.
        /// </summary>
        private const int LVIF_TEXT = 0x0001;

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, uint dwSize, uint flAllocationType, uint flProtect);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, uint dwSize, uint dwFreeType);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, int nSize, ref UInt32 vNumberOfBytesRead);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, IntPtr lpBuffer, int nSize, ref UInt32 vNumberOfBytesRead);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);
        [DllImport("user32.DLL")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        [DllImport("user32.DLL")]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);
        [DllImport("user32.DLL")]
        private static extern IntPtr FindWindow(string lpszClass, string lpszWindow);
        [DllImport("user32.DLL")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint dwProcessId);

        #region "To Reorder Desktop Icons"

        /// <summary>
        /// Copied byte for byte into the shell process, so its field order must match the native
        /// structure. The other side reads it with its own pointer size, so this layout fits when
        /// both processes share a bitness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LVITEM
        {
            public int mask;
            public int iItem;
            public int iSubItem;
            public int state;
            public int stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public IntPtr lParam;
            public int iIndent;
            public int iGroupId;
            public int cColumns;
            public IntPtr puColumns;
        };
        private const int SHCNE_UPDATEDIR = 0x00001000;
        private const int SHCNF_PATH = 0x0001;
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);
        private const int SHCNF_FLUSHNOWAIT = 0x3000;
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const int SHCNF_IDLIST = 0x0000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern IntPtr ILCreateFromPathW(string pszPath);

        /// <summary>
        /// Packs x into the low 16 bits and y into the high 16 bits, the form LVM_SETITEMPOSITION
        /// takes. Example: (300, 200) gives 200 &lt;&lt; 16 | 300 = 13107500; values above 32767
        /// wrap through the short cast.
        /// </summary>
        private static IntPtr MakeLParam(int wLow, int wHigh)
        {
            return (IntPtr)(((short)wHigh << 16) | (wLow & 0xFFFF));
        }
        #endregion

        #region Moving Desktop folders
        /// <summary>
        /// To move the the name folder to mousecursor position
        /// </summary>
        /// <param name="name">folder name to move</param>
        /// <param name="desktopPath">Desktop path where to move</param>
        public static void MoveDEsktopFolder(string name, string desktopPath)
        {
            RPCViewerDnDLog.WriteLogFile("Start -MoveDEsktopFolder");
            IntPtr procHandle = new IntPtr();
            IntPtr remoteAddress = new IntPtr();

            // Kepp function in try-finally ehich will run vsn close the handlers even if the actual function fails in middle 
            try
            {
                IniFile MyIni = new IniFile("RPCSettings.ini");
                // Convert.ToInt32 throws on non-numeric text, and the catch below only logs that.
                int posX = Convert.ToInt32(MyIni.Read("CursorPosForIconMv_X", "General Settings"));
                int posY = Convert.ToInt32(MyIni.Read("CursorPosForIconMv_Y", "General Settings"));
                RPCViewerDnDLog.WriteLogFile(" Primary Screen resolution: " + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width.ToString() + "and" + System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height.ToString() + " Actuals : " + posX.ToString() + " and " + posY.ToString());
                // A point inside the primary screen, edges included, ends the method without
                // moving anything; only points outside it go on.
                if (
                    posX >= 0 && posX <= System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width
                    &&
                    posY >= 0 && posY <= System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height

                    )
                {
                    return;
                }
                Thread.Sleep(1000);
                // First we need to find the shell window and then the list window(handles of both are needed)
                IntPtr hWndShellDef = FindWindowEx(GetShellWindow(), IntPtr.Zero, "SHELLDLL_DefView", null);
                IntPtr desktopWindow = GetDesktopWindow();
                IntPtr topWindow = new IntPtr();
                IntPtr listView = new IntPtr();
                // When the shell window hosts SHELLDLL_DefView directly, the list view is looked
                // up with the window title "FolderView".
                if (hWndShellDef != IntPtr.Zero)
                    listView = FindWindowEx(hWndShellDef, IntPtr.Zero, "SysListView32", "FolderView"); // non-multi monitor desktop: shell windows is a child of progman
                else
                {
                    // Otherwise the WorkerW windows are walked in order, each call resuming after
                    // the previous one, until one hosts SHELLDLL_DefView; the list view there is
                    // found by class alone.
                    do
                    {
                        topWindow = FindWindowEx(desktopWindow, topWindow, "WorkerW", null); // multi-monitor desktop: shell windows is a child of one of many WorkerW windows
                        hWndShellDef = FindWindowEx(topWindow, IntPtr.Zero, "SHELLDLL_DefView", null);
                    } while (hWndShellDef == IntPtr.Zero);
                    listView = FindWindowEx(hWndShellDef, IntPtr.Zero, "SysListView32", null);
                }
                // The item count bounds the loop, which queries indexes 0 to itemCount - 1.
                int itemCount = SendMessage(listView, LVM_GETITEMCOUNT, 0, 0);
                itemCount.ToString();
                uint pid;
                // The list view's memory belongs to its owning process, so that process is opened
                // with operation, read and write rights for the allocation and copies below.
                GetWindowThreadProcessId(listView, out pid);
                procHandle = OpenProcess(PROCESS_VM_READ | PROCESS_VM_WRITE | PROCESS_VM_OPERATION, false, pid);
                // One page, reused for every item: the LVITEM sits at offset 0 and the label
                // buffer directly after it.
                remoteAddress = VirtualAllocEx(procHandle, IntPtr.Zero, 4096, MEM_RESERVE | MEM_COMMIT, PAGE_READWRITE);
                RPCViewerDnDLog.WriteLogFile("Processing : " + name);
                for (int i = 0; i < itemCount; i++)
                {
                    byte[] text = new byte[256];
                    LVITEM[] item = new LVITEM[1];
                    // Pinned so that UnsafeAddrOfPinnedArrayElement yields addresses that cannot
                    // move during the memory copies.
                    GCHandle textHandle = GCHandle.Alloc(text, GCHandleType.Pinned);
                    GCHandle itemHandle = GCHandle.Alloc(item, GCHandleType.Pinned);
                    item[0].mask = LVIF_TEXT;
                    item[0].iItem = i;
                    item[0].iSubItem = 0;
                    item[0].cchTextMax = text.Length;
                    // pszText must be an address inside the shell process, so it points into the
                    // remote page just past the struct.
                    item[0].pszText = IntPtr.Add(remoteAddress, Marshal.SizeOf(typeof(LVITEM)));
                    UInt32 bytesWritten = 0;
                    // Order matters: the struct has to be in the remote page before LVM_GETITEMW
                    // reads it, and the label can only be read back after the message has
                    // returned.
                    WriteProcessMemory(procHandle, remoteAddress, Marshal.UnsafeAddrOfPinnedArrayElement(item, 0), Marshal.SizeOf(typeof(LVITEM)), ref bytesWritten);
                    SendMessage(listView, LVM_GETITEMW, i, remoteAddress);
                    ReadProcessMemory(procHandle, IntPtr.Add(remoteAddress, Marshal.SizeOf(typeof(LVITEM))), Marshal.UnsafeAddrOfPinnedArrayElement(text, 0), text.Length, ref bytesWritten);
                    itemHandle.Free();
                    textHandle.Free();
                    // bytesWritten now holds the count read; the label is decoded as UTF-16 and
                    // cut at the first NUL.
                    string itemText = Encoding.Unicode.GetString(text, 0, (int)bytesWritten);
                    if (itemText.IndexOf('\0') > -1)
                    {
                        itemText = itemText.Remove(itemText.IndexOf('\0'));
                    }

                    SendMessage(listView, LVM_GETITEMPOSITION, i, remoteAddress);
                    System.Windows.Point[] p = new System.Windows.Point[1];
                    GCHandle pHandle = GCHandle.Alloc(p, GCHandleType.Pinned);
                    ReadProcessMemory(procHandle, remoteAddress, Marshal.UnsafeAddrOfPinnedArrayElement(p, 0), Marshal.SizeOf(typeof(System.Windows.Point)), ref bytesWritten);
                    pHandle.Free();
                    string postion = p[0].ToString();


                    // Ordinal, case-sensitive match on the full label or on the label without its
                    // extension, so the name "Report" matches "Report.docx"; every matching item
                    // is moved.
                    if (itemText.Equals(name) || Path.GetFileNameWithoutExtension(itemText).Equals(name))
                    {
                        int minX = int.MaxValue; int minY = int.MaxValue; int maxX = int.MinValue; int maxY = int.MinValue;
                        RPCViewerDnDLog.WriteLogFile("Moving : " + name);
                        // Union of all monitor bounds; the primary monitor starts at 0, so minX
                        // and minY end at 0 or below.
                        foreach (Screen screen in Screen.AllScreens)
                        {
                            Rectangle bounds = screen.Bounds;
                            minX = Math.Min(minX, bounds.X);
                            minY = Math.Min(minY, bounds.Y);
                            maxX = Math.Max(maxX, bounds.Right);
                            maxY = Math.Max(maxY, bounds.Bottom);
                        }

                        // Shifts the stored point by the leftmost and topmost monitor edges.
                        // Example: a monitor at X = -1920 gives minX = -1920, so posX 100 becomes
                        // virtualX 2020; with no monitor left of the primary, virtualX equals
                        // posX.
                        int virtualX = Math.Abs(minX) + posX;
                        int virtualY = Math.Abs(minY) + posY;
                        RPCViewerDnDLog.WriteLogFile("CursorPosForIconMv_X " + posX.ToString() + " virtualx :" + virtualX.ToString());
                        RPCViewerDnDLog.WriteLogFile("CursorPosForIconMv_y " + posY.ToString() + " virtualY :" + virtualY.ToString());
                        SendMessage(listView, LVM_SETITEMPOSITION, i, MakeLParam(virtualX, virtualY).ToInt32());
                    }
                }
                RPCViewerDnDLog.WriteLogFile("End -MoveDEsktopFolder");
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal that the move did not
                // happen.
                RPCViewerDnDLog.WriteLogFile(" Exception while moving the folder : " + ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early return and a caught exception, so the
                // remote page and the handle are released whichever path was taken.
                VirtualFreeEx(procHandle, remoteAddress, 0, MEM_RELEASE);
                CloseHandle(procHandle);
            }
        }
        #endregion
    }
}
