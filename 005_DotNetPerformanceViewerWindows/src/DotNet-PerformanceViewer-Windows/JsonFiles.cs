/*
 * Keeps one settings object for the performance viewer and writes it to disk as JSON. The
 * constructor makes sure a HelpDesk Performance Viewer folder exists under the common application
 * data folder and creates an empty settingsJson. CreateSettingsJsonFile later serializes
 * settingsJson to settings_ plus the machine ID plus .Json in that folder. settingsJson is public,
 * so whatever it holds at that moment is what gets written.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ObriTo;

namespace AlmeVio
{
    public class PerformanceJson
    {
        /// <summary>
        /// For consistency we are using Lock instead of Synchronized
        /// </summary>
        private static object _lockPerformanceJsonObject = new object();
        private static PerformanceJson instance = null;
        /// <summary>
        /// Creates the instance on first read. If that throws, the error is logged and the current
        /// value of instance, possibly null, is returned.
        /// </summary>
        public static PerformanceJson Instance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockPerformanceJsonObject)
                        {
                            instance = new PerformanceJson();
                        }
                    }
                    return instance;
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog("Exception @ Creating PerformanceJson Instance [" + ex.ToString() + "]");
                    return instance;
                }
            }
        }

        private const string ProxySettingJsonFileName = "proxySettings.Json";
        /// <summary>
        /// Static but assigned on each constructor run; it ends with a backslash so file names can
        /// be appended directly.
        /// </summary>
        public static string PerfApplicationPath = string.Empty;
        /// <summary>
        /// Fixed when the type's static fields are initialized, so App.MachineId must already be
        /// set by then; changing it later does not rename the file.
        /// </summary>
        public static string SettingJsonFileName = "settings_"+App.MachineId+".Json";
        public SerializationClasses settingsJson;
        /// <summary>
        /// Errors are logged, not thrown. A failure while creating the folder skips the
        /// settingsJson line, leaving it null.
        /// </summary>
        public PerformanceJson()
        {
            try
            {
                //app path initialization
                PerfApplicationPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\HelpDesk Performance Viewer\\";
                if (!Directory.Exists(PerfApplicationPath))
                {
                    Directory.CreateDirectory(PerfApplicationPath);
                }

                if (settingsJson == null)
                {
                    settingsJson = new SerializationClasses();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog("Exception @ PerformaceHelper Constructor " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Failures are logged with this method's name rather than thrown.
        /// </summary>
        public void CreateSettingsJsonFile()
        {
            try
            {
                SerializationAndDeserialization.SerializeClassIntoJsonFile(PerfApplicationPath + SettingJsonFileName, settingsJson);
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ExtensionClass.ProcessException(ex) + System.Environment.NewLine + System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }      
    }

}
