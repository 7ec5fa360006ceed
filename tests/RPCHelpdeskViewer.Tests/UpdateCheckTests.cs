using System;
using System.Net;
using System.Text;
using System.Threading;
using ObriTo;
using ObriTo.Common;
using Xunit;

namespace RPCHelpdeskViewer.Tests
{
    public class UpdateCheckTests
    {
        // Stand-in of the version page on 127.0.0.1, answering every request with the given text.
        static string ServeOnce(string answer, out HttpListener listener)
        {
            string url = "http://127.0.0.1:" + (20000 + new Random().Next(1000)) + "/version/";
            listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            HttpListener server = listener;
            new Thread(() =>
            {
                try
                {
                    HttpListenerContext context = server.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch { }
            }) { IsBackground = true }.Start();
            return url;
        }

        // The version page's {name=value,...} text gives the versionNumber; a page without it, or no server, gives "".
        [Fact]
        public void VersionIsReadFromTheVersionPage()
        {
            DataFolder.Use();
            HttpListener listener;
            string url = ServeOnce("{productName=HelpDesk, versionNumber=7.6.43, releaseDate=2024-07-08}", out listener);
            Assert.Equal("7.6.43", CommonUtilityFunctions.GetRPCVersion(url));
            listener.Stop();

            url = ServeOnce("{productName=HelpDesk}", out listener);
            Assert.Equal("", CommonUtilityFunctions.GetRPCVersion(url));
            listener.Stop();
            Assert.Equal("", CommonUtilityFunctions.GetRPCVersion("http://127.0.0.1:9/version/"));
        }

        // "Remind me after N days" stores "<now>_N" (VersionUpdate.WriteValueIntoIni); the reminder is due on and after day N.
        [Fact]
        public void RemindLaterIsDueAfterTheChosenDays()
        {
            DataFolder.Use();
            var ini = new IniFile("RPCSettings.ini");
            string days;
            Assert.False(CommonUtilityFunctions.ReadDateFromIni(out days));

            ini.Write("UpdateDate", DateTime.Now.ToString() + "_5", "DesktopIconClick");
            Assert.False(CommonUtilityFunctions.ReadDateFromIni(out days));
            Assert.Equal("5", days);

            ini.Write("UpdateDate", DateTime.Now.AddDays(-2).ToString() + "_2", "DesktopIconClick");
            Assert.True(CommonUtilityFunctions.ReadDateFromIni(out days));
            ini.Write("UpdateDate", DateTime.Now.AddDays(-10).ToString() + "_1", "DesktopIconClick");
            Assert.True(CommonUtilityFunctions.ReadDateFromIni(out days));
        }
    }
}
