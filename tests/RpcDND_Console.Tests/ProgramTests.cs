using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace RpcDND_Console.Tests
{
    // Program.Main takes product and variant from the path of the running binary and ends the process itself,
    // so it runs here as a child: the mono binary and RpcDND_Console.exe are copied into a folder whose name
    // picks the variant, and the window gets a display from an Xvfb started for the test.
    public class ProgramTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "rpcdnd-" + Guid.NewGuid().ToString("N"));
        readonly Process xvfb;
        readonly string display;

        public ProgramTests()
        {
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            display = ":" + xvfb.StandardOutput.ReadLine().Trim();
        }

        string Install(string folder)
        {
            string dir = Path.Combine(root, folder);
            Directory.CreateDirectory(dir);
            File.Copy(Process.GetCurrentProcess().MainModule.FileName, Path.Combine(dir, "mono"));
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ProgramTests).Assembly.Location), "RpcDND_Console.exe"), Path.Combine(dir, "RpcDND_Console.exe"));
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "mono") + "\"").WaitForExit();
            return dir;
        }

        Process Run(string dir)
        {
            var info = new ProcessStartInfo(Path.Combine(dir, "mono"), "RpcDND_Console.exe") { WorkingDirectory = dir, UseShellExecute = false };
            info.EnvironmentVariables["DISPLAY"] = display;
            return Process.Start(info);
        }

        static string Log(string dir) => File.ReadAllText(Path.Combine(dir, "RpcDND_Console_log.txt"));

        [Fact]
        public void ViewerVariantRunsWithoutWatchdogHostVariantWatchesTheDesktop()
        {
            string viewer = Install("HelpDesk Viewer");
            string host = Install("HelpDesk");
            using (Process v = Run(viewer))
            using (Process h = Run(host))
            {
                try
                {
                    Assert.True(h.WaitForExit(30000), "host variant with no desktop process should exit");
                    Assert.Equal(0, h.ExitCode);
                    Assert.False(v.HasExited, "viewer variant should keep running");
                    Assert.Contains("IsDesktopAlive : wont run for unattended or HD viewer", Log(viewer));
                    Assert.Contains("IsDesktopAlive : Started checking", Log(host));
                }
                finally
                {
                    if (!v.HasExited) v.Kill();
                    if (!h.HasExited) h.Kill();
                }
            }
        }

        [Fact]
        public void WatchdogExitsOnceTheDesktopProcessIsGone()
        {
            string host = Install("HelpDesk");
            string desktop = Path.Combine(root, "RPCHelpDeskDesktop");
            File.Copy("/bin/sleep", desktop);
            Process.Start("chmod", "+x \"" + desktop + "\"").WaitForExit();
            using (Process watched = Process.Start(desktop, "120"))
            using (Process p = Run(host))
            {
                try
                {
                    Assert.False(p.WaitForExit(12000), "should stay while the desktop process runs");
                    watched.Kill();
                    Assert.True(p.WaitForExit(20000), "should exit after the desktop process is gone");
                    Assert.Equal(0, p.ExitCode);
                }
                finally
                {
                    if (!watched.HasExited) watched.Kill();
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        public void Dispose()
        {
            if (!xvfb.HasExited) xvfb.Kill();
            try { Directory.Delete(root, true); } catch (Exception) { }
        }
    }
}
