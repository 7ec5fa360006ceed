using CalvaBex.Common;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxvaVan.Common
{
    /// <summary>
    /// Sends the viewer's logs as an error report: zips the log folder and PUTs it to the upload URL that the
    /// integrating application gives in its SendErrorReport pipe line ("&lt;cmd&gt;|&lt;parent&gt;|&lt;url&gt;").
    /// Progress goes to LogNotify as (S3ProgressStatus, message).
    /// </summary>
    public class S3CompatibleLogUploader
    {
        public event Action<int, string> LogNotify;

        public void ProcessS3LogUpload(string[] msgcontents)
        {
            string url = msgcontents != null && msgcontents.Length > 2 ? msgcontents[2] : string.Empty;
            Task.Run(() => upload(url));
        }

        private async Task upload(string url)
        {
            notify(S3ProgressStatus.Started, string.Empty);
            string folder = LogWriter.GetLogFolderPath();
            if (!Directory.Exists(folder) || Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length == 0)
            {
                notify(S3ProgressStatus.NoLog, string.Empty);
                return;
            }
            string zipPath = Path.Combine(Path.GetTempPath(), "ViewerLogs_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".zip");
            try
            {
                notify(S3ProgressStatus.InProgress, string.Empty);
                ZipFile.CreateFromDirectory(folder, zipPath);
                notify(S3ProgressStatus.Progress, "50");
                using (var client = new HttpClient())
                using (var content = new ByteArrayContent(File.ReadAllBytes(zipPath)))
                {
                    var response = await client.PutAsync(url, content);
                    notify(response.IsSuccessStatusCode ? S3ProgressStatus.Completed : S3ProgressStatus.Failed, ((int)response.StatusCode).ToString());
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in error report upload: " + e.Message);
                notify(S3ProgressStatus.Failed, e.Message);
            }
            finally
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
            }
        }

        private void notify(S3ProgressStatus status, string message)
        {
            LogNotify?.Invoke((int)status, message);
        }
    }
}
