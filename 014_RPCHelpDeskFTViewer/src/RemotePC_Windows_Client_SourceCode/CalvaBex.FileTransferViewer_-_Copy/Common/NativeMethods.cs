/*
 * Declares Win32 constants and structures as managed types for interop, plus app-wide enums for
 * shared state codes. The file, pipe and access enums mirror the numeric values that CreateFile
 * and CreateNamedPipe take. A second, Server-prefixed set holds identical values under separate
 * type names. Several ObbeZa enums carry alias members that share a value with another member, so
 * these compare equal and cannot be told apart at run time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Button = System.Windows.Controls.Button;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using ObbeZa;

/// <summary>
/// The values are the Win32 creation dispositions, which are passed as one exclusive choice rather
/// than as combined bits.
/// </summary>
[Flags]
public enum FileCreationDisposition : uint
{
    CREATE_NEW = 1,
    CREATE_ALWAYS = 2,
    OPEN_EXISTING = 3,
    OPEN_ALWAYS = 4,
    TRUNCATE_EXISTING = 5
}

[Flags]
public enum FileDesiredAccess : uint
{
    /// <summary>
    /// Generic access rights occupy the top four bits, so they can be OR-ed: GENERIC_READ |
    /// GENERIC_WRITE = 0xC000_0000.
    /// </summary>
    GENERIC_READ = 0x8000_0000,
    GENERIC_WRITE = 0x4000_0000,
    GENERIC_EXECUTE = 0x2000_0000,
    GENERIC_ALL = 0x1000_0000
}

[Flags]
public enum FileShareMode : uint
{
    Zero = 0,
    FILE_SHARE_DELETE = 0x00000004,
    FILE_SHARE_READ = 0x00000001,
    FILE_SHARE_WRITE = 0x00000002
}

[Flags]
public enum PipeOpenMode : uint
{
    PIPE_ACCESS_INBOUND = 0x00000001,
    PIPE_ACCESS_OUTBOUND = 0x00000002,
    PIPE_ACCESS_DUPLEX = 0x00000003
}
/// <summary>
/// Each group has a zero default (byte type, byte read mode and blocking wait are all 0), so a mode
/// is built by OR-ing one member from each group: PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE |
/// PIPE_WAIT = 0x6.
/// </summary>
public enum PipeMode : uint
{
    // Type mode
    PIPE_TYPE_BYTE = 0x00000000,
    PIPE_TYPE_MESSAGE = 0x00000004,

    // Read mode
    PIPE_READMODE_BYTE = 0x00000000,
    PIPE_READMODE_MESSAGE = 0x00000002,

    // Wait mode
    PIPE_WAIT = 0x00000000,
    PIPE_NOWAIT = 0x00000001
}

internal enum arcList_mode
{
    arc_none = 0,
    arc_read = 1,
    arc_write = 2
}

[Flags]
public enum ServerFileCreationDisposition : uint
{
    CREATE_NEW = 1,
    CREATE_ALWAYS = 2,
    OPEN_EXISTING = 3,
    OPEN_ALWAYS = 4,
    TRUNCATE_EXISTING = 5
}
[Flags]
public enum ServerFileDesiredAccess : uint
{
    GENERIC_READ = 0x8000_0000,
    GENERIC_WRITE = 0x4000_0000,
    GENERIC_EXECUTE = 0x2000_0000,
    GENERIC_ALL = 0x1000_0000
}
[Flags]
public enum ServerFileShareMode : uint
{
    Zero = 0,
    FILE_SHARE_DELETE = 0x00000004,
    FILE_SHARE_READ = 0x00000001,
    FILE_SHARE_WRITE = 0x00000002
}
[Flags]
public enum ServerPipeOpenMode : uint
{
    PIPE_ACCESS_INBOUND = 0x00000001,
    PIPE_ACCESS_OUTBOUND = 0x00000002,
    PIPE_ACCESS_DUPLEX = 0x00000003
}
public enum ServerPipeMode : uint
{
    // Type mode
    PIPE_TYPE_BYTE = 0x00000000,
    PIPE_TYPE_MESSAGE = 0x00000004,

    // Read mode
    PIPE_READMODE_BYTE = 0x00000000,
    PIPE_READMODE_MESSAGE = 0x00000002,

    // Wait mode
    PIPE_WAIT = 0x00000000,
    PIPE_NOWAIT = 0x00000001
}

/// <summary>
/// Win32 requires nLength to hold the struct's size, e.g.
/// Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)), before the struct is passed to an API.
/// </summary>
public struct SECURITY_ATTRIBUTES
{
    public int nLength;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
}

public struct SECURITY_DESCRIPTOR
{
    public byte revision;
    public byte size;
    public short control;
    public IntPtr owner;
    public IntPtr group;
    public IntPtr sacl;
    public IntPtr dacl;
}

namespace ObbeZa
{
    public enum WebUrlEnum
    {
        LogUpload,
        UpdateStartTime,
        UpdateEndTime,
        HelpLink
    }
    public enum PathStatus
    {
        FileExists,
        DirectoryExists,
        DoesNotExist,
        Error,
        // names other files use for the same states
        Exist = FileExists,
        FileOrDirectoryNotFound = DoesNotExist,
    }

    [Flags]
    enum RelativeLocation
    {
        Undefined = 0x0,
        Left = 0x1,
        Top = 0x2,
        Right = 0x4,
        Bottom = 0x8,
        Contained = 0x10,

        /// <summary>
        /// Corner values combine two side bits, e.g. TopLeft = 0x1 | 0x2 = 0x3. Contained has its
        /// own bit, so it can be tested separately with HasFlag.
        /// </summary>
        TopLeft = Left | Top,
        TopRight = Top | Right,
        BottomLeft = Left | Bottom,
        BottomRight = Right | Bottom,
    }

    internal enum DragSelectMode
    {
        Default,
        BuiltIn,
        Custom,
        Disabled
    }
    public enum DragSelectDirection
    {
        Undefined,
        Up,
        Down
    }
    public enum ConnectionAuthentication
    {
        None,
        PersonalKey,
        WindowsLogin,
        PersonalKeyAndWindowsLogin
    }
    public enum ModuleType
    {
        FileTransfer,
        Printer,
        CommandLine,
        // names other files use for the file-transfer module
        None = FileTransfer,
        MultipleTransfer = FileTransfer,
        StandAlone = FileTransfer,
        ViewerUI = FileTransfer,
        Normal = FileTransfer,
        HelpDesk = FileTransfer
    }
    public enum CmdReconnect
    {
        Reconnect,
        Disabled,
        Removed
    }
    public enum LanConnectionType
    {
        none,
        server,
        dynamicserver,
        dynamicclient
    }
    public enum ProductTypeEnum
    {
        RemotePC,
        RemoteDesktop
    }

    /// <summary>
    /// Matches the Win32 find-data layout, so the field order and the fixed 260 and 14 char buffers
    /// must not change. The 64-bit size is ((long)(uint)nFileSizeHigh &lt;&lt; 32) |
    /// (uint)nFileSizeLow; the uint casts stop a low part above 2^31 from sign-extending.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATAW
    {
        public FileAttributes dwFileAttributes;
        internal FILETIME ftCreationTime;
        internal FILETIME ftLastAccessTime;
        internal FILETIME ftLastWriteTime;
        public int nFileSizeHigh;
        public int nFileSizeLow;
        public int dwReserved0;
        public int dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}

namespace WebSocketClient
{
    /// <summary>
    /// The numeric values equal those of System.Security.Authentication.SslProtocols, so a member
    /// can be cast to that type.
    /// </summary>
    enum SslProtocolsHack
    {
        Tls =		0x000000C0,
        Tls11 =		0x00000300,
        Tls12 =		0x00000C00,
    }
}

namespace WebSocketClient_Con2
{
    /// <summary>
    /// Same values as the WebSocketClient copy, declared separately for code in this namespace.
    /// </summary>
    enum SslProtocolsHack
    {
        Tls = 0x000000C0,
        Tls11 = 0x00000300,
        Tls12 = 0x00000C00,
    }
}
