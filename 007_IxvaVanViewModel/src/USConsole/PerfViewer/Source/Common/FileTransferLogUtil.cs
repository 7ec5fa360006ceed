using CalvaBex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxvaVan.Common
{
    /// <summary>
    /// A file-transfer log left by TransferClient.exe: the session, its token and topic, and the files sent.
    /// </summary>
    public class FileTransferLog
    {
        public string session_id { get; set; }
        public string token { get; set; }
        public string proxy_topic { get; set; }
        public List<JObject> files { get; set; }

        [JsonIgnore]
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Reads the file-transfer logs (%ProgramData%\CalvaBex Performance Viewer\FileTransferLogs\*.json), hands each one
    /// to FileTransferLogRead for upload, and deletes it once the upload succeeded or was refused (401).
    /// </summary>
    public class FileTransferLogUtil
    {
        public event Action<FileTransferLog> FileTransferLogRead;

        public static string LogFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalvaBex Performance Viewer", "FileTransferLogs");

        public bool IsLogExists()
        {
            return Directory.Exists(LogFolder) && Directory.GetFiles(LogFolder, "*.json").Length > 0;
        }

        /// <summary>
        /// Hands on the logs whose file name starts with the machine id, or all logs when it is empty.
        /// </summary>
        public void ProcessFileTransferLog(string machineId)
        {
            if (!IsLogExists())
                return;
            foreach (string path in Directory.GetFiles(LogFolder, "*.json"))
            {
                if (!string.IsNullOrWhiteSpace(machineId) && !Path.GetFileName(path).StartsWith(machineId))
                    continue;
                try
                {
                    FileTransferLog log = JsonConvert.DeserializeObject<FileTransferLog>(File.ReadAllText(path));
                    if (log == null)
                        continue;
                    log.FilePath = path;
                    FileTransferLogRead?.Invoke(log);
                }
                catch (Exception e)
                {
                    LogWriter.Error("Exception in reading file transfer log " + path + ": " + e.Message);
                }
            }
        }

        public void HandleApiCallResponse(bool? isSuccess, int? code, FileTransferLog log)
        {
            if ((isSuccess == true || code == 401) && log != null && File.Exists(log.FilePath))
            {
                File.Delete(log.FilePath);
            }
        }
    }
}
