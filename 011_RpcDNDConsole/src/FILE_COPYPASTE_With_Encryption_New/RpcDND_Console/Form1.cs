using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

namespace RpcDND_Console
{
    // Helper window of the copy-paste utility: it stays out of sight, watches the clipboard and keeps the paths store
    // (Paths.xml beside the exe, <Paths><key>value</key></Paths>) up to date: key CopiedPath holds the files last copied, joined by '|'.
    public class Form1 : Form
    {
        private readonly Logger log = new Logger();
        private readonly XMLWriter xmlWriter;
        private readonly Timer clipboardTimer = new Timer();
        private string lastCopiedPaths = string.Empty;

        public Form1()
        {
            Text = "RpcDND_Console";
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            xmlWriter = new XMLWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Paths.xml"));
            clipboardTimer.Interval = 1000;
            clipboardTimer.Tick += clipboardTimer_Tick;
            clipboardTimer.Start();
        }

        private void clipboardTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!Clipboard.ContainsFileDropList())
                {
                    return;
                }
                StringCollection files = Clipboard.GetFileDropList();
                string[] paths = new string[files.Count];
                files.CopyTo(paths, 0);
                string copiedPaths = string.Join("|", paths);
                if (copiedPaths != lastCopiedPaths)
                {
                    xmlWriter.writeIntoXml("CopiedPath", copiedPaths);
                    lastCopiedPaths = copiedPaths;
                    log.Write("FILE_COPYPASTE : Form1 : CopiedPath : " + copiedPaths);
                }
            }
            catch (Exception ex)
            {
                log.Write("FILE_COPYPASTE : Form1 : clipboard : " + ex.Message);
            }
        }
    }
}
