using CalvaBex.Common;
using IxvaVan.Common;
using IxvaVan.ViewModel;
using System;
using System.Windows;

namespace IxvaVan
{
    /// <summary>
    /// HelpDesk Performance viewer. Arguments (all optional, name=value):
    /// integrationLevel=N, integrationMode=1, attended=1, weblauncher=1, connectionId=ID, parentHandle=HWND, settingsPath=FILE.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            foreach (string arg in e.Args)
            {
                int index = arg.IndexOf('=');
                string name = (index > 0 ? arg.Substring(0, index) : arg).TrimStart('-', '/').ToLower();
                string value = index > 0 ? arg.Substring(index + 1) : "1";
                switch (name)
                {
                    case "integrationlevel":
                        int level;
                        Global.IntegrationLevel = int.TryParse(value, out level) ? level : 0;
                        Global.IntegrationMode = true;
                        break;
                    case "integrationmode":
                        Global.IntegrationMode = value == "1";
                        break;
                    case "attended":
                        Global.AttendedAccessflow = value == "1";
                        Global.IntegrationMode = true;
                        break;
                    case "weblauncher":
                        Global.Weblauncherflow = value == "1";
                        break;
                    case "connectionid":
                        Global.ConnectionId = value;
                        break;
                    case "parenthandle":
                        Global.DeepClientAppHandle = value;
                        break;
                    case "settingspath":
                        Global.SettingsPath = value;
                        break;
                }
            }
            LogWriter.Info("HelpDesk Performance viewer started: " + string.Join(" ", e.Args));
            if (!string.IsNullOrWhiteSpace(Global.SettingsPath))
            {
                ViewerFileStorage.SettingsPath = Global.SettingsPath;
                ViewerStorageFactory.DefaultStorage.LoadSettings();
            }

            var window = new MainWindow();
            MainWindow = window;
            window.DataContext = new MainWindowViewModel();
            // In integration mode the window stays hidden until a valid registration (settings mode) or the integrating application shows it.
            if (!Global.IntegrationMode)
            {
                window.Show();
            }
        }

        private void Application_Deactivated(object sender, EventArgs e)
        {
            Global.PopupHideAction?.Invoke();
        }
    }
}
