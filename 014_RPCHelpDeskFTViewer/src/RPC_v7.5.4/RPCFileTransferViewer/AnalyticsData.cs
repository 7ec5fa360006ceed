/*
 * Queues analytics events as JSON text files in an Analytics folder under App.dataPath, then
 * uploads them later in the background. CaptureOperationAnalytics fills an AnalyticsJsonClass and
 * CreateAnalyticsJson writes it to a timestamped file. InitilizeAnalyticsTimer starts a loop that
 * calls StartAnalyticsDataProcess every minute. That call reads and deletes each queued file
 * through ReadAllTextFiles, splits the contents into batches and posts each batch through
 * CallAnalyticsApi. The folder is the only state shared between writers and the uploader, and Stop
 * ends the loop through the shared _cts.
 */
using Newtonsoft.Json;
using ObbeZa.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace ObbeZa
{
    internal class AnalyticsData
    {

        private static object _lockAnalyticsObject = new object();
        private static AnalyticsData instance = null;
        /// <summary>
        /// Lazily created singleton with a double-checked lock, so concurrent first callers still
        /// get one instance; the outer check skips the lock once the instance exists.
        /// </summary>
        public static AnalyticsData GetInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (_lockAnalyticsObject)
                    {
                        if (instance == null)
                        {
                            instance = new AnalyticsData();
                        }
                    }
                }

                return instance;
            }
        }
        /// <summary>
        /// Failures such as an unwritable folder are only logged, so a caller never sees an
        /// exception and the event is not queued.
        /// </summary>
        public void CreateAnalyticsJson(AnalyticsJsonClass ajcObj)
        {
            try
            {
                var settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                // Serialize the object data to a JSON string
                string jsonString = JsonConvert.SerializeObject(ajcObj, Formatting.Indented);

                // Define the directory path and create it if it doesn't exist
                string _strPath = App.dataPath.Trim('\\') + "\\Analytics";
                if (!Directory.Exists(_strPath))
                {
                    Directory.CreateDirectory(_strPath);
                }

                // Get the current date and time with millisecond precision to ensure unique file names
                string timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");

                // Create a unique file name using the timestamp
                string fileName = "file_" + timeStamp + ".txt";

                // Create and write the JSON data to the file
                File.WriteAllText(Path.Combine(_strPath, fileName), jsonString);


            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ CreateAnlyticsJson [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// One upload cycle, which drains whatever files exist at the moment of reading.
        /// </summary>
        public void StartAnalyticsDataProcess()
        {
            try
            {
                string filePath = App.dataPath.Trim('\\') + "\\Analytics";

                // Read Analytics Json data and store in List<string>
                List<string> enterpriseData = ReadAllTextFiles(filePath);

                // Call Analytics api in Batch of 200 
                int batchSize = 200;
                // With 450 queued records and a batch size of 200, this makes three posts of 200,
                // 200 and 50 records; an empty folder makes no post.
                ProcessAnalyticsRecordInBatches(enterpriseData, batchSize);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ CallAnalyticsApi [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Each pass takes the next slice with GetRange and advances processedRecords by that
        /// slice's length until all records are sent. An exception stops the remaining batches, and
        /// the records in them have already been removed from disk.
        /// </summary>
        public void ProcessAnalyticsRecordInBatches(List<string> AnalyticsRecords, int batchSize)
        {
            try
            {
                int totalRecords = AnalyticsRecords.Count;
                int processedRecords = 0;
                while (processedRecords < totalRecords)
                {
                    // Determine the size of the next batch
                    int remainingRecords = totalRecords - processedRecords;
                    int currentBatchSize = Math.Min(batchSize, remainingRecords);
                    // Extract the current batch
                    List<string> batch = AnalyticsRecords.GetRange(processedRecords, currentBatchSize);
                    // Process the batch
                    CallAnalyticsApi(batch);

                    // Update the count of processed records
                    processedRecords += currentBatchSize;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ ProcessAnalyticsRecordInBatches [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Posts one batch and logs the raw response; the status and message values returned by
        /// reference are not examined.
        /// </summary>
        public void CallAnalyticsApi(List<string> batch)
        {
            try
            {
                WEBAPICALL objWebService = new WEBAPICALL(30000);
                string strAPIURL = "http://203.0.113.10:8080/analytics/add/windows";
                string strResponse = string.Empty;
                string strStatus = string.Empty;
                string strResonseMessage = string.Empty;
                // Each file holds one serialized object, so joining with commas inside brackets
                // yields a JSON array, for example three files give "[ {...},{...},{...} ]".
                string input_json = "[ " + string.Join(",", batch) + " ]";
                string contType = "application/x-www-form-urlencoded; charset=utf-8";

                objWebService.ExecutePostURL(strAPIURL, input_json, contType, ref strResponse, ref strStatus, ref strResonseMessage);
                RPCFTLog.WriteLogFile("Analytics api result : [" + strResponse + "]");

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ CallAnalyticsApi [" + ex.ToString() + "]");
            }

        }
        /// <summary>
        /// Returns the contents of every readable .txt file in the folder, in the order
        /// Directory.GetFiles lists them. It returns an empty list when the folder is missing.
        /// </summary>
        public List<string> ReadAllTextFiles(string folderPath)
        {
            List<string> jsonContents = new List<string>();

            try
            {
                if (Directory.Exists(folderPath))
                {

                    string[] files = Directory.GetFiles(folderPath, "*.txt");

                    foreach (string file in files)
                    {
                        try
                        {
                            string content = File.ReadAllText(file);
                            jsonContents.Add(content);


                            // The delete runs only after a successful read, so the next cycle does
                            // not collect this file again. A file whose read throws stays in the
                            // folder and is tried again on the next cycle.
                            File.Delete(file);

                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Error reading file " + file + ": " + ex.ToString());
                        }
                    }
                }
                else
                    RPCFTLog.WriteLogFile("Directory does not exist.");
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ Analytics json data read [" + ex.ToString() + "]");
            }

            return jsonContents;
        }

        /// <summary>
        /// Shared with Stop. Each InitilizeAnalyticsTimer call replaces it with a new source.
        /// </summary>
        public CancellationTokenSource _cts;
        public void InitilizeAnalyticsTimer()
        {
            try
            {
                _cts = new CancellationTokenSource();
                // The loop is started without awaiting it, so this method returns at once. Errors
                // inside the loop are logged there, not here.
                Task.Run(async () => await UpdateAnalyticsDataPeriodically(_cts.Token));

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ InitilizeAnalyticsTimer [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The first upload runs immediately, and later ones follow one minute after the previous
        /// cycle ends.
        /// </summary>
        private async Task UpdateAnalyticsDataPeriodically(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        StartAnalyticsDataProcess();
                        // Passing the token lets Stop interrupt the wait at once instead of after
                        // the full minute. The resulting TaskCanceledException ends the loop
                        // through the catch below.
                        await Task.Delay(TimeSpan.FromMinutes(1), token);

                    }
                    catch (TaskCanceledException)
                    {
                        RPCFTLog.WriteLogFile("Analytics updates cancelled");
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ UpdateAnalyticsDataPeriodically [" + ex.ToString() + "]");
            }

        }
        /// <summary>
        /// The null-conditional call makes Stop harmless when the timer was never started.
        /// </summary>
        public void Stop()
        {
            try
            {
                _cts?.Cancel();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Ex @ Stop Analytics Timer [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Builds one event record and queues it on disk; nothing is sent until the next upload
        /// cycle.
        /// </summary>
        public void CaptureOperationAnalytics(string strConnectionStatus, string strOperationname)
        {

            string strConType = string.Empty;
            // conn_type is "1" when App.IsPerformanceViewerFT is set and "0" otherwise.
            if (App.IsPerformanceViewerFT)
                strConType = "1";
            else
                strConType = "0";
            IniFile ini = new IniFile("RPCSettings.ini");
            AnalyticsJsonClass ajcObj = new AnalyticsJsonClass();
            ajcObj.type_id = strOperationname;
            ajcObj.is_success = strConnectionStatus; //connect success/fail
            ajcObj.conn_type = strConType; //1-GW PF, 0-GW FT
            // Two lookups are chained here. The value read for Username under DesktopIconClick
            // becomes the first argument of a second Read with "AT", so the token lookup depends
            // on the stored user name.
            ajcObj.pt = ini.Read(ini.Read("Username", "DesktopIconClick"), "AT"); //appToken
            ajcObj.v_type = "Windows"; // Windows or MacOS; use only Windows or ios (devicetype)
            ajcObj.v_ver = ini.Read("ProductVersion", "General Settings"); //ft current version
            ajcObj.h_ver = App.hostVersion; //hostversion (windows)
            ajcObj.v_type = "Windows"; // Viewer OS
            // Only the exact string "0" selects the failure text. Any other status, including an
            // empty one, gets the success text.
            if (strConnectionStatus == "0")
                ajcObj.desc = "The file transfer connection was unsuccessful.";
            else
                ajcObj.desc = "The file transfer connection was successful.";
            ajcObj.h_type = App.hostOsType;
            CreateAnalyticsJson(ajcObj);
            

        }
    }
}
