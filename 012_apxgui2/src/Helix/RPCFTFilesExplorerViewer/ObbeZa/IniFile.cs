using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

namespace ObbeZa
{
    // INI store of the FT viewer (the Windows profile-file format, read and written here): Path.INI sits beside the exe, every other file (RPCSettings.ini, HostDesc.ini ...) in App.dataPath
    public class IniFile
    {
        protected string Path;

        private static readonly object _lockIni = new object();

        public IniFile(string IniPath)
        {
            if (IniPath.Equals("Path.INI", StringComparison.OrdinalIgnoreCase))
            {
                string strExePath = Assembly.GetExecutingAssembly().Location;
                Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strExePath), IniPath);
            }
            else if (System.IO.Path.IsPathRooted(IniPath))
            {
                Path = IniPath;
            }
            else
            {
                Path = System.IO.Path.Combine(App.dataPath ?? string.Empty, IniPath);
            }
        }

        public string Read(string Key, string Section)
        {
            lock (_lockIni)
            {
                if (!File.Exists(Path))
                    return string.Empty;
                string[] lines = File.ReadAllLines(Path, Encoding.Default);
                int index = FindKey(lines, Key, Section);
                if (index < 0)
                    return string.Empty;
                return lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            lock (_lockIni)
            {
                List<string> lines = File.Exists(Path) ? new List<string>(File.ReadAllLines(Path, Encoding.Default)) : new List<string>();
                int index = FindKey(lines.ToArray(), Key, Section);
                if (index >= 0)
                {
                    if (Value == null)
                        lines.RemoveAt(index);
                    else
                        lines[index] = Key + "=" + Value;
                }
                else if (Value != null)
                {
                    int section = FindSection(lines.ToArray(), Section);
                    if (section < 0)
                    {
                        lines.Add("[" + Section + "]");
                        lines.Add(Key + "=" + Value);
                    }
                    else
                    {
                        int insertAt = section + 1;
                        while (insertAt < lines.Count && !lines[insertAt].TrimStart().StartsWith("["))
                            insertAt++;
                        while (insertAt > section + 1 && lines[insertAt - 1].Trim().Length == 0)
                            insertAt--;
                        lines.Insert(insertAt, Key + "=" + Value);
                    }
                }
                string folder = System.IO.Path.GetDirectoryName(Path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllLines(Path, lines, Encoding.Default);
            }
        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section);
        }

        private static int FindSection(string[] lines, string Section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]") && string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(string[] lines, string Key, string Section)
        {
            int section = FindSection(lines, Section);
            if (section < 0)
                return -1;
            for (int i = section + 1; i < lines.Length && !lines[i].TrimStart().StartsWith("["); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    // INI file whose values may hold any Unicode text (host descriptions, remote paths): the value is stored as Base64 of UTF-8
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string IniPath) : base(IniPath)
        {
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            string value = Read(Key, Section);
            if (string.IsNullOrEmpty(value))
                return value;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
        }

        public void WriteUnicode(string Key, string Value, string Section)
        {
            Write(Key, string.IsNullOrEmpty(Value) ? Value : Convert.ToBase64String(Encoding.UTF8.GetBytes(Value)), Section);
        }
    }
}
