using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AlmeVio
{
    /// <summary>
    /// Settings file in the data folder ("RPCSettings.ini" and the like), [Section] and Key=Value lines, names compared
    /// without case as the Windows profile functions do. Written in managed code so that it behaves the same everywhere.
    /// </summary>
    public class IniFile
    {
        public string Path;
        private static readonly object lockIni = new object();

        public IniFile(string IniPath)
        {
            if (System.IO.Path.IsPathRooted(IniPath))
                Path = IniPath;
            else if (App.dataPath.EndsWith("\\") || App.dataPath.EndsWith("/"))
                Path = App.dataPath + IniPath;
            else
                Path = App.dataPath + "\\" + IniPath;
            if (System.IO.Path.DirectorySeparatorChar != '\\')
                Path = Path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        public string Read(string Key, string Section)
        {
            lock (lockIni)
            {
                List<string> lines = Load();
                int keyLine = Find(lines, Section, Key, out _);
                if (keyLine < 0)
                    return string.Empty;
                string line = lines[keyLine];
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            return Read(Key, Section);
        }

        /// <summary>Writes Key=Value in [Section]; a null Value deletes the key, a null Key the whole section.</summary>
        public void Write(string Key, string Value, string Section)
        {
            lock (lockIni)
            {
                List<string> lines = Load();
                int keyLine = Find(lines, Section, Key, out int sectionEnd);
                if (Key == null)
                {
                    int start = FindSection(lines, Section);
                    if (start >= 0)
                        lines.RemoveRange(start, sectionEnd - start);
                }
                else if (keyLine >= 0)
                {
                    if (Value == null) lines.RemoveAt(keyLine);
                    else lines[keyLine] = Key + "=" + Value;
                }
                else if (Value != null)
                {
                    if (sectionEnd < 0)
                    {
                        lines.Add("[" + Section + "]");
                        lines.Add(Key + "=" + Value);
                    }
                    else
                        lines.Insert(sectionEnd, Key + "=" + Value);
                }
                string folder = System.IO.Path.GetDirectoryName(Path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllLines(Path, lines.ToArray(), Encoding.Unicode);
            }
        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section);
        }

        public void DeleteSection(string Section)
        {
            Write(null, null, Section);
        }

        public bool KeyExists(string Key, string Section)
        {
            return Read(Key, Section).Length > 0;
        }

        private List<string> Load()
        {
            return File.Exists(Path) ? new List<string>(File.ReadAllLines(Path)) : new List<string>();
        }

        private static int FindSection(List<string> lines, string Section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("[") && t.EndsWith("]") && string.Equals(t.Substring(1, t.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        // Index of the Key line in Section (-1 if absent); sectionEnd is the index after the section's last line (-1 if no section).
        private static int Find(List<string> lines, string Section, string Key, out int sectionEnd)
        {
            sectionEnd = -1;
            int start = FindSection(lines, Section);
            if (start < 0)
                return -1;
            int found = -1;
            int i = start + 1;
            for (; i < lines.Count; i++)
            {
                string t = lines[i].Trim();
                if (t.StartsWith("["))
                    break;
                int eq = t.IndexOf('=');
                if (found < 0 && Key != null && eq > 0 && string.Equals(t.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    found = i;
            }
            while (i > start + 1 && lines[i - 1].Trim().Length == 0)
                i--;
            sectionEnd = i;
            return found;
        }
    }
}
