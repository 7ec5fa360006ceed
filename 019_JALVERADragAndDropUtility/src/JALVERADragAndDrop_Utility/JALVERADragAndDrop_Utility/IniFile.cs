/*
 * Reads and writes Windows INI files through the kernel32 profile-string calls, with the file
 * location fixed once in the constructor. Any method given a null section falls back to the
 * executing assembly's name. Deleting reuses Write: a null value removes one key, and a null key
 * and value remove a whole section. Read and ReadUnicodeData differ only in calling the ANSI or
 * the wide-character API.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ZalleRix;

namespace ZalleRix
{
    public class IniFile
    {
        public string Path;
        private string EXE = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileStringW(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        public IniFile(string IniPath)
        {
           // Only the name "Path.INI", after trimming, is placed beside the executable, so this
           // file can be read before App.AppDataPath is known. For example, a Location of
           // C:\App\x.exe gives C:\App\Path.INI.
           if(IniPath.Trim() == "Path.INI")
                Path = System.Reflection.Assembly.GetExecutingAssembly().Location.Substring(0,System.Reflection.Assembly.GetExecutingAssembly().Location.LastIndexOf("\\")+1) + IniPath; //path of the exe, to deal with the Path.ini path issue on local drive systems
           else
           {
               // Adds a backslash only when AppDataPath lacks one, so "C:\Data" and "C:\Data\"
               // both give "C:\Data\x.ini".
               if (App.AppDataPath.EndsWith("\\"))
               {
                   Path = App.AppDataPath + IniPath;
               }
               else
               {
                   Path = App.AppDataPath +"\\"+ IniPath;
               }
           }
        }

        public string Read(string Key, string Section)
        {
            var RetVal = new StringBuilder(4000000);
            // A missing key returns the empty default, so callers cannot tell an absent key from
            // an empty value.
            GetPrivateProfileString(Section??EXE, Key, "", RetVal, 4000000, Path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section??EXE, Key, Value, Path);
        }

        public void DeleteKey(string Key, string Section)
        {
            Write(Key, null, Section??EXE);
        }

        public void DeleteSection(string Section)
        {
            Write(null, null, Section??EXE);
        }

        public bool KeyExists(string Key, string Section)
        {
            // An existing key whose value is empty counts as absent here.
            return Read(Key, Section).Length > 0;
        }

        public string ReadUnicodeData(string Key, string Section)
        {
            var RetVal = new StringBuilder(4000000);
            GetPrivateProfileStringW(Section ?? EXE, Key, "", RetVal, 4000000, Path);
            return RetVal.ToString();
        }
    }
}
