using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CalvaBex.Common
{
    // Version and folder of the running program.
    public static partial class ApplicationUtils
    {
        public static string AssemblyDirectory
        {
            get { return Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location); }
        }

        public static string GetProductVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
        }
    }
}
