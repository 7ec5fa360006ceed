using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ViewerHostKeyPopup
{
    /// <summary>
    /// Reads and writes "key=value" lines under "[section]" headers, as GetPrivateProfileString and
    /// WritePrivateProfileString do. Path.INI lies beside the exe; the other files (RPCSettings.ini,
    /// PerformanceViewer.INI) lie in the data folder that Path.INI names (App.dataPath).
    /// </summary>
    public class IniFile
    {
        private static readonly object fileLock = new object();
        private string Name;

        public IniFile(string IniPath)
        {
            Name = IniPath.Trim();
        }

        // Resolved at each use: App creates some IniFile objects before it has read the data folder from Path.INI.
        private string Path
        {
            get
            {
                if (Name == "Path.INI")
                {
                    string exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(exePath), Name);
                }
                return System.IO.Path.Combine(App.dataPath, Name);
            }
        }

        public string Read(string Key, string Section)
        {
            lock (fileLock)
            {
                if (!File.Exists(Path))
                    return string.Empty;
                bool inSection = false;
                foreach (string line in File.ReadAllLines(Path, Encoding.Default))
                {
                    string text = line.Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        inSection = string.Equals(text.Substring(1, text.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection && KeyOf(text) != null && string.Equals(KeyOf(text), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return text.Substring(text.IndexOf('=') + 1).Trim();
                    }
                }
                return string.Empty;
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            lock (fileLock)
            {
                List<string> lines = File.Exists(Path) ? new List<string>(File.ReadAllLines(Path, Encoding.Default)) : new List<string>();
                int sectionStart = -1;
                int insertAt = -1;
                for (int i = 0; i < lines.Count; i++)
                {
                    string text = lines[i].Trim();
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        if (sectionStart >= 0)
                            break;
                        if (string.Equals(text.Substring(1, text.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                            sectionStart = insertAt = i + 1;
                    }
                    else if (sectionStart >= 0)
                    {
                        if (KeyOf(text) != null && string.Equals(KeyOf(text), Key, StringComparison.OrdinalIgnoreCase))
                        {
                            lines[i] = Key + "=" + Value;
                            File.WriteAllLines(Path, lines, Encoding.Default);
                            return;
                        }
                        if (text.Length > 0)
                            insertAt = i + 1;
                    }
                }
                if (sectionStart < 0)
                {
                    lines.Add("[" + Section + "]");
                    insertAt = lines.Count;
                }
                lines.Insert(insertAt, Key + "=" + Value);
                File.WriteAllLines(Path, lines, Encoding.Default);
            }
        }

        private static string KeyOf(string line)
        {
            int index = line.IndexOf('=');
            return (index > 0 && !line.StartsWith(";")) ? line.Substring(0, index).Trim() : null;
        }
    }
}
