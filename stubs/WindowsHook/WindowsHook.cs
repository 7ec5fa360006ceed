// Stand-in for the WindowsHook library (global keyboard and mouse hooks), which no registry serves.
// The callers only import its namespace and call none of its members; this type only makes the namespace exist.
namespace WindowsHook
{
    public static class WindowsHookNamespace
    {
    }
}
