using System.Runtime.InteropServices;

namespace RPCDownloader
{
    // Path.INI in the application's data folder (App.dataPath), the one the extracted viewer reads.
    public class ApplicationIniFile
    {
        private static ApplicationIniFile instance;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        public static ApplicationIniFile GetInstance
        {
            get
            {
                if (instance == null)
                    instance = new ApplicationIniFile();
                return instance;
            }
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section, Key, Value, App.dataPath + "Path.INI");
        }
    }
}
