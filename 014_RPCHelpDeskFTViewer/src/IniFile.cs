// IniFile and IniFileForUnicode: the viewer's INI stores. API as the callers use it and as
// 019's ZalleRix.IniFile has it: "Path.INI" lives beside the exe, any other name in App.dataPath. Plain managed
// [section] key=value files, so the same code runs where kernel32's profile API does not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ObbeZa
{
    public class IniFile
    {
        protected readonly string path;
        protected virtual Encoding FileEncoding { get { return new UTF8Encoding(false); } }
        private static readonly object _fileLock = new object();

        public IniFile(string IniPath)
        {
            path = ResolvePath(IniPath);
        }

        public string FilePath { get { return path; } }

        private static string ResolvePath(string iniPath)
        {
            if (Path.IsPathRooted(iniPath))
                return iniPath;
            if (string.Equals(iniPath, "Path.INI", StringComparison.OrdinalIgnoreCase))
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniPath);
            return Path.Combine(GetDataPath(), iniPath);
        }

        private static string GetDataPath()
        {
            try
            {
                return AppDataPath();
            }
            catch (Exception)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        private static string AppDataPath()
        {
            return string.IsNullOrEmpty(App.dataPath) ? AppDomain.CurrentDomain.BaseDirectory : App.dataPath;
        }

        private List<string> Load()
        {
            if (!File.Exists(path))
                return new List<string>();
            return new List<string>(File.ReadAllLines(path, FileEncoding));
        }

        private void Save(List<string> lines)
        {
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllLines(path, lines, FileEncoding);
        }

        private static bool IsSection(string line, string section)
        {
            string t = line.Trim();
            return t.StartsWith("[") && t.EndsWith("]") && string.Equals(t.Substring(1, t.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        private static int KeyIndex(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("["))
                {
                    if (inSection)
                        return -1;
                    inSection = IsSection(t, section);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection)
                    continue;
                if (t.Length > 0)
                    sectionEnd = i + 1;
                int eq = t.IndexOf('=');
                if (eq > 0 && string.Equals(t.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        public string Read(string Key, string Section = null)
        {
            lock (_fileLock)
            {
                try
                {
                    List<string> lines = Load();
                    int end;
                    int idx = KeyIndex(lines, Section ?? string.Empty, Key, out end);
                    if (idx < 0)
                        return string.Empty;
                    string line = lines[idx];
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        // The same read for values longer than the profile API's usual buffer.
        public string ReadLarge(string Key, string Section = null)
        {
            return Read(Key, Section);
        }

        public void Write(string Key, string Value, string Section = null)
        {
            lock (_fileLock)
            {
                List<string> lines = Load();
                int end;
                int idx = KeyIndex(lines, Section ?? string.Empty, Key, out end);
                string entry = Key + "=" + Value;
                if (idx >= 0)
                    lines[idx] = entry;
                else if (end >= 0)
                    lines.Insert(end, entry);
                else
                {
                    lines.Add("[" + Section + "]");
                    lines.Add(entry);
                }
                Save(lines);
            }
        }

        public void DeleteKey(string Key, string Section = null)
        {
            lock (_fileLock)
            {
                List<string> lines = Load();
                int end;
                int idx = KeyIndex(lines, Section ?? string.Empty, Key, out end);
                if (idx >= 0)
                {
                    lines.RemoveAt(idx);
                    Save(lines);
                }
            }
        }

        public bool KeyExists(string Key, string Section = null)
        {
            return Read(Key, Section).Length > 0;
        }
    }

    // The host-description store (HostDesc.ini), kept in UTF-16 so descriptions in any script survive.
    public class IniFileForUnicode : IniFile
    {
        protected override Encoding FileEncoding { get { return Encoding.Unicode; } }

        public IniFileForUnicode(string IniPath) : base(IniPath)
        {
        }

        public string ReadUnicodeData(string Key, string Section = null)
        {
            return Read(Key, Section);
        }

        public void WriteUnicode(string Key, string Value, string Section = null, string unused = null)
        {
            Write(Key, Value, Section);
        }
    }
}

namespace ViewerHostKeyPopup
{
    // PerformanceV2 (017, linked in) reads its key from RPCSettings.ini through IniFile; it uses the viewer's store.
    internal class IniFile : ObbeZa.IniFile
    {
        public IniFile(string IniPath) : base(IniPath)
        {
        }
    }
}
