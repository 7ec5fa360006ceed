using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ObriTo
{
    /// <summary>
    /// RPCHelpdeskViewer.exe: reads the data folder from Path.INI beside the exe ([Path] path, as the other programs of the
    /// suite do; %ProgramData%\HelpDesk Viewer\ by default), shares it with the libraries, and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        public static string dataPath = string.Empty;
        public static string InstallPath = string.Empty;
        public static string PipePartialName = string.Empty;
        public static string ProductName = "HelpDesk";
        public static string Version = string.Empty;
        public static string SSO_User_Name = string.Empty;
        public static string strGroup_ID = string.Empty;
        public static string UserPlantype = string.Empty;
        public static string LastReadHostList = string.Empty;
        public static string sRetun2FA = string.Empty;
        public static ICollection oReturn2FA;
        public static bool IsSubAdmin, IsSuperAdmin, EntUser, NewNewAccount, IsWindows7orAbove, reInstall;
        public static bool m_bRememberCheck, m_bRememberAutoLogin;
        public static int nAllowedHostCount, CurrentHostCount;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            InitializePaths(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            new IxvaVan().Show();
        }

        /// <summary>Sets the install and data folders and the values read from RPCSettings.ini there.</summary>
        public static void InitializePaths(string installFolder)
        {
            InstallPath = installFolder.EndsWith("\\") ? installFolder : installFolder + "\\";
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            AlmeVio.App.dataPath = InstallPath;
            string path = new AlmeVio.IniFile(Path.Combine(installFolder, "Path.INI")).Read("path", "Path");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HelpDesk Viewer");
            dataPath = path.EndsWith("\\") ? path : path + "\\";
            Directory.CreateDirectory(dataPath);
            AlmeVio.App.dataPath = dataPath;
            LordeFen.ProductInfo.ProductType = LordeFen.ProductTypeEnum.HelpDeskViewer;
            LordeFen.App.dataPath = dataPath.TrimEnd('\\');
            LordeFen.App.sLogFilePath = dataPath + "LordeFenLog.txt";
            IniFile ini = new IniFile("RPCSettings.ini");
            PipePartialName = ini.Read("Pipe", "General Settings");
            AlmeVio.App.MachineId = ini.Read("ID", "General Settings");
        }
    }
}
