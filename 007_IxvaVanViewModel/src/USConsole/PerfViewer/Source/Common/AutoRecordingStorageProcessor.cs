using CalvaBex.Common;
using System;
using System.IO;
using System.Linq;

namespace IxvaVan.Common
{
    /// <summary>
    /// Keeps the session recordings folder under the size limit of the preferences (recording_size_limit, MB):
    /// after a session ends, the oldest recordings are deleted until the folder fits.
    /// </summary>
    public static class AutoRecordingStorageProcessor
    {
        public static void CheckforStorageCleanup()
        {
            try
            {
                string folder = ViewerStorageFactory.DefaultStorage.RecordingFilePath();
                long limitMB = ViewerStorageFactory.DefaultStorage.RecordingSizeLimit();
                if (limitMB <= 0 || string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                    return;

                var files = new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).ToList();
                long total = files.Sum(f => f.Length);
                long limit = limitMB * 1024 * 1024;
                foreach (FileInfo file in files)
                {
                    if (total <= limit)
                        break;
                    total -= file.Length;
                    file.Delete();
                    LogWriter.Info("Recording deleted to keep the storage limit: " + file.Name);
                }
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in recording storage cleanup: " + e.Message);
            }
        }
    }
}
