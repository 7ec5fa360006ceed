// Stand-in for the CbtHook library (a computer-based-training hook that styles Win32 message boxes), which no registry serves.
// Its callers use only the message-box style values; they are the Win32 MB_* flag combinations the names spell out.
namespace CbtHook
{
    public static class CbtHookFlags
    {
        public const int MB_OK = 0x0, MB_OKCANCEL = 0x1, MB_ICONQUESTION = 0x20, MB_ICONINFORMATION = 0x40, MB_SYSTEMMODAL = 0x1000;
    }
}

namespace CbtHookClient
{
    // The client side of the hook has no member its callers use; this type only makes the namespace exist.
    public static class CbtHookClientNamespace
    {
    }
}

public class CBTHook
{
    public enum MessageBoxType
    {
        MBOK_MBCANCEL_MBICONQUESTION = CbtHook.CbtHookFlags.MB_OKCANCEL | CbtHook.CbtHookFlags.MB_ICONQUESTION,
        MB_SYSTEMMODAL_MBOK_MBICONINFORMATION = CbtHook.CbtHookFlags.MB_SYSTEMMODAL | CbtHook.CbtHookFlags.MB_OK | CbtHook.CbtHookFlags.MB_ICONINFORMATION
    }
}
