using System;
using System.IO;

namespace LordeFen
{
    /// <summary>
    /// Paths the library's log and INI file read. LordeFen has no application of its own: the program that loads it
    /// (the helpdesk viewer) keeps its data folder here.
    /// </summary>
    public static class App
    {
        public static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), PredefinedElements.HELPDESKVIEWER);
        public static string sLogFilePath = Path.Combine(dataPath, "LordeFenLog.txt");
    }
}
