namespace ObriTo
{
    /// <summary>
    /// RPCSettings.ini and the other settings files of the viewer, in App.dataPath (AlmeVio.IniFile does the reading and writing).
    /// </summary>
    public class IniFile : AlmeVio.IniFile
    {
        public IniFile(string IniPath) : base(IniPath)
        {
        }

        /// <summary>Path of RPCWhiteboard.txt, the whiteboard-tool JSON that the core viewer writes into the data folder.</summary>
        public string Jsonpath()
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), "RPCWhiteboard.txt");
        }
    }

    /// <summary>HostDesc.ini, whose host descriptions may hold any Unicode text.</summary>
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string IniPath) : base(IniPath)
        {
        }

        public void WriteUnicode(string Key, string Value, string Section)
        {
            Write(Key, Value, Section);
        }
    }
}

namespace ObriTo
{
    /// <summary>The one RPCSettings.ini of the viewer, shared.</summary>
    public static class ConfigurationIniFile
    {
        private static IniFile instance;

        public static IniFile GetInstance
        {
            get { return instance ?? (instance = new IniFile("RPCSettings.ini")); }
        }
    }
}
