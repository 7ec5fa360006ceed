using System;
using System.Text;
using System.Web.Script.Serialization;
using RPCDownloader;
using Xunit;

namespace RPCHelpDeskDownloader.Tests
{
    // What the downloader's jobs read, parsed as MainWindow parses it (JavaScriptSerializer).
    public class DownloaderTests
    {
        [Fact]
        public void UpdateCheck_ReadsTheVersionFromBothVersionAnswers()
        {
            var js = new JavaScriptSerializer();
            // GetRPCVersion: suite answer, then helpdesk answer
            Assert.Equal("7.7.32", js.Deserialize<VersionDetails>("{\"status\":\"OK\",\"versionNumber\":\"7.7.32\"}").versionNumber);
            Assert.Equal("6.9.5", js.Deserialize<HelpDeskVersionDetails>("{\"code\":200,\"message\":{\"versionNumber\":\"6.9.5\"}}").message.versionNumber);
        }

        [Fact]
        public void BackupAgent_ReadsCloudBackupSettingsAndRenameError()
        {
            var js = new JavaScriptSerializer();
            // RPCSettings.ini [<user>] cloud_backup decides install (1) or uninstall (0) and the installer's arguments
            Cloudbackup cb = js.Deserialize<Cloudbackup>("{\"status\":\"1\",\"group_name\":\"Sales\",\"deployment_token\":\"tok-9\"}");
            Assert.Equal("1", cb.status);
            Assert.Equal("Sales", cb.group_name);
            Assert.Equal("tok-9", cb.deployment_token);
            // RenamePostRequest: the first error's description of a failed rename
            RootObject err = js.Deserialize<RootObject>("{\"status\":\"FORBIDDEN\",\"code\":403,\"errorsCount\":1,\"errors\":[{\"description\":\"Invalid token\"}]}");
            Assert.Equal("Invalid token", err.errors[0].description);
        }

        [Fact]
        public void DeviceName_Base64HostDescriptionIsDecoded_PlainTextIsKept()
        {
            string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Büro PC 1"));
            Assert.Equal("Büro PC 1", Utilities.ConvertFromBase64(b64, "0"));
            // a plain name (not Base64: length or characters) stays as it is
            Assert.Equal("Front desk", Utilities.ConvertFromBase64("Front desk", "0"));
        }
    }
}
