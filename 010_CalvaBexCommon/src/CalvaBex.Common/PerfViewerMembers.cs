using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace CalvaBex.Common
{
    // The slice of the viewer's settings store that only the performance viewer (007) uses:
    // the settings file it reads (a web launcher or integrating program names its own) and the recording size limit.
    public partial class ViewerFileStorage
    {
        public static string SettingsPath
        {
            get { return settingsPath; }
            set { settingsPath = value; }
        }

        // preferenceSettings.recording_size_limit in MB (written by the web settings), 0 when there is none.
        public long RecordingSizeLimit()
        {
            lock (fileLock)
            {
                try
                {
                    if (File.Exists(settingsPath))
                    {
                        JToken limit = JObject.Parse(File.ReadAllText(settingsPath)).SelectToken("preferenceSettings.recording_size_limit");
                        long value;
                        if (limit != null && long.TryParse(limit.ToString(), out value))
                            return value;
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.Error("Error reading the recording size limit: " + ex.Message);
                }
                return 0;
            }
        }
    }
}
