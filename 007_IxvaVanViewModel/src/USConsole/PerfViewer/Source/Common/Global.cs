using System;
using IxvaVan.Wrapper;

namespace IxvaVan.Common
{
    /// <summary>
    /// Values of the running viewer: start arguments (integration level, connection id, owner window, settings file) and the current login.
    /// </summary>
    public static class Global
    {
        public static int IntegrationLevel { get; set; }

        public static bool IntegrationMode { get; set; }

        public static bool AttendedAccessflow { get; set; }

        public static bool Weblauncherflow { get; set; }

        public static string ConnectionId { get; set; } = string.Empty;

        public static string DeepClientAppHandle { get; set; } = string.Empty;

        public static string SettingsPath { get; set; } = string.Empty;

        public static LoginWrapper LoginDetails { get; set; }

        public static Action PopupHideAction { get; set; }
    }
}
