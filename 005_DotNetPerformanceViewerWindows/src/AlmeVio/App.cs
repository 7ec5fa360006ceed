using System;
using System.IO;

namespace AlmeVio
{
    /// <summary>
    /// Values the library reads from the program that loads it: the data folder of its INI and log files, and the machine id
    /// that names the performance-viewer settings file. The helpdesk viewer sets them at start-up.
    /// </summary>
    public static class App
    {
        public static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HelpDesk Viewer") + "\\";
        public static string MachineId = string.Empty;
    }
}
