using System;
using System.IO;

namespace ZalleRix
{
    // INI file written in Unicode (HostDesc.ini); ReadLargeUnicodeData reads a value of any length straight from the file.
    public class IniFileForUnicode : IniFile
    {
        public IniFileForUnicode(string IniPath) : base(IniPath)
        {
        }

        public string ReadLargeUnicodeData(string Key, string Section)
        {
            if (!File.Exists(Path))
            {
                return string.Empty;
            }
            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(Path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), Section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}
