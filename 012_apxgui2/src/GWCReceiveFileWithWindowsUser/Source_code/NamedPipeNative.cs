using System;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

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

public struct SECURITY_ATTRIBUTES
{
    public int nLength;
    public IntPtr lpSecurityDescriptor;
    public bool bInheritHandle;
}

[Flags]
public enum PipeOpenMode : uint
{
    PIPE_ACCESS_INBOUND = 0x00000001,
    PIPE_ACCESS_OUTBOUND = 0x00000002,
    PIPE_ACCESS_DUPLEX = 0x00000003
}

public enum PipeMode : uint
{
    //type mode
    PIPE_TYPE_BYTE = 0x00000000,
    PIPE_TYPE_MESSAGE = 0x00000004,

    // Read mode

    PIPE_READMODE_BYTE = 0x00000000,
    PIPE_READMODE_MESSAGE = 0x00000002,

    PIPE_WAIT = 0x00000000,
    PIPE_NOWAIT = 0x00000001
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
    //type mode
    PIPE_TYPE_BYTE = 0x00000000,
    PIPE_TYPE_MESSAGE = 0x00000004,

    // Read mode

    PIPE_READMODE_BYTE = 0x00000000,
    PIPE_READMODE_MESSAGE = 0x00000002,

    PIPE_WAIT = 0x00000000,
    PIPE_NOWAIT = 0x00000001
}

[Flags]
public enum FileCreationDisposition : uint
{
    CREATE_NEW = 0x00000001,
    CREATE_ALWAYS = 0x00000002,
    OPEN_EXISTING = 0x00000003,
    OPEN_ALWAYS = 0x00000004,
    TRUNCATE_EXISTING = 0x00000005
}

[Flags]
public enum FileDesiredAccess : uint
{
    GENERIC_READ = 0x80000000,
    GENERIC_WRITE = 0x40000000,
    GENERIC_EXECUTE = 0x20000000,
    GENERIC_ALL = 0x10000000
}

[Flags]
public enum FileShareMode : uint
{
    Zero = 0x00000000,
    FILE_SHARE_DELETE = 0x00000004,
    FILE_SHARE_READ = 0x00000001,
    FILE_SHARE_WRITE = 0x00000002
}


[Flags]
public enum ServerFileCreationDisposition : uint
{
    CREATE_NEW = 0x00000001,
    CREATE_ALWAYS = 0x00000002,
    OPEN_EXISTING = 0x00000003,
    OPEN_ALWAYS = 0x00000004,
    TRUNCATE_EXISTING = 0x00000005
}

[Flags]
public enum ServerFileDesiredAccess : uint
{
    GENERIC_READ = 0x80000000,
    GENERIC_WRITE = 0x40000000,
    GENERIC_EXECUTE = 0x20000000,
    GENERIC_ALL = 0x10000000
}

[Flags]
public enum ServerFileShareMode : uint
{
    Zero = 0x00000000,
    FILE_SHARE_DELETE = 0x00000004,
    FILE_SHARE_READ = 0x00000001,
    FILE_SHARE_WRITE = 0x00000002
}
