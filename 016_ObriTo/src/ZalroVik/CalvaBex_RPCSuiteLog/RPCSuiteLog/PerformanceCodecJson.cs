/*
 * Keeps one JSON settings file for the performance viewer and changes it field by field. The file
 * sits in a folder two directory levels above the application data path. Each public Update method
 * follows the same cycle: ReadJsonSettingsFile loads the whole file, the method changes one
 * registration value, top-level value or per-machine session entry, and
 * CreateJsonPerformanceSettingFiles serializes the whole object back over the file. When the file
 * is missing but could be read, a fresh object with an empty registration and an empty session
 * list is built and written. Exceptions are logged through RPCSuiteLog and not rethrown, so
 * callers are not told when a change failed to persist.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObriTo
{
    using CryptLib = global::CryptLib.CryptLib;
    /// <summary>
    /// Callers reach this class through the static Instance property, because the only constructor
    /// is private. All members share the static paths and the file behind them.
    /// </summary>
    public class PerformanceCodecJson
    {
        /// <summary>
        /// Held only while Instance creates the single object.
        /// </summary>
        private static object _lockMoveObject = new object();
        /// <summary>
        /// Starts as null. Instance creates it on first access and returns it afterwards.
        /// </summary>
        private static PerformanceCodecJson instance = null;
        /// <summary>
        /// Strips the last backslash segment from App.dataPath. For "C:\A\B\Data" this gives
        /// "C:\A\B". If the path has no backslash, LastIndexOf returns -1 and Substring(0, -1)
        /// throws while the type is being initialized.
        /// </summary>
        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\"));
        /// <summary>
        /// Strips one more segment from tempPath, so "C:\A\B" becomes "C:\A". The viewer folder
        /// therefore sits two levels above the data path.
        /// </summary>
        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
        /// <summary>
        /// Ends with a backslash, so a file name can be appended directly. Continuing the example,
        /// this is "C:\A\CalvaBex Performance Viewer\".
        /// </summary>
        public static string pathForPVCodecJson = pathForCodec + "\\CalvaBex Performance Viewer\\";
        /// <summary>
        /// Full path of the settings file that every read and write in this class uses, for example
        /// "C:\A\CalvaBex Performance Viewer\settings.json".
        /// </summary>
        public String Settings_PVCodecpath = PerformanceCodecJson.pathForPVCodecJson + "settings.json";
        /// <summary>
        /// Makes directory creation and file overwrite in CreateJsonPerformanceSettingFiles one
        /// step for threads that share this lock.
        /// </summary>
        static Object lockMethodCreateJsonPerformanceSettingFiles = new Object();
        /// <summary>
        /// Makes the existence check and full read in ReadJsonSettingsFile one step for threads
        /// that share this lock. It is a different object from the write lock.
        /// </summary>
        static Object lockMethodReadJsonSettingsFile = new Object();

        /// <summary>
        /// Private, so Instance is the only place an object of this class is created.
        /// </summary>
        private PerformanceCodecJson()
        {

        }
        /// <summary>
        /// Returns the shared object and creates it on the first call.
        /// </summary>
        public static PerformanceCodecJson Instance
        {
            get
            {
                try
                {
                    // The null check happens before the lock is taken. Threads that all see null
                    // before any of them assigns each run the assignment inside the lock in turn.
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            instance = new PerformanceCodecJson();
                        }
                    }
                    return instance;
                }
                catch (Exception ex)
                {
                    // If anything throws, the error is logged and the current field is returned,
                    // which may still be null.
                    RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-Instance [" + ex.ToString() + "]");
                    return instance;
                }

            }
        }
        /// <summary>
        /// Creates the settings file with default content when it does not exist yet: an empty
        /// session list and an empty registration object. An existing file is left untouched and a
        /// log line is written.
        /// </summary>
        public void JsonForPerformanceCodecSettings()
        {
            try
            {

                // Only existence is checked. An existing file with unreadable content is not
                // replaced here.
                if (File.Exists(Settings_PVCodecpath) == true)
                {
                    RPCSuiteLog.WriteLogFile("JsonForCodecSettings File Already Exits");

                }
                else
                {
                    PerformanceSettingsJsonData PerformanceSettingsJsonData = new PerformanceSettingsJsonData();

                    PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();

                    PerformanceSettingsJsonData.registration = new PerformanceRegistration();

                    // Both branches end in CreateJsonPerformanceSettingFiles, which also creates
                    // the folder if it is missing. They differ only in their log message.
                    if (Directory.Exists(pathForPVCodecJson) == true)
                    {
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        RPCSuiteLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New File");
                    }
                    else
                    {
                        Directory.CreateDirectory(pathForPVCodecJson);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        RPCSuiteLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New Dir/File");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error from the existence checks or the folder creation is logged here.
                // Nothing is retried, despite the wording of the message.
                RPCSuiteLog.WriteLogFile("Performance Codec- - JsonForCodecSettings  retries");
            }
        }
        /// <summary>
        /// Serializes the whole settings object over the settings file, replacing its previous
        /// content. Every Update method relies on this to persist its change. A failure, such as a
        /// locked file or a denied path, is only logged, so the caller continues as if the write
        /// succeeded.
        /// </summary>
        private void CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData PerformanceSettingsJsonData)
        {

            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles)
                {

                    // Checked again here because the Update methods call this method directly,
                    // without going through JsonForPerformanceCodecSettings.
                    if (!Directory.Exists(pathForPVCodecJson))
                    {
                        Directory.CreateDirectory(pathForPVCodecJson);
                    }

                    // The StreamWriter(string) constructor truncates an existing file, so the
                    // written JSON fully replaces the old content.
                    using (StreamWriter sw = new StreamWriter(Settings_PVCodecpath))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(sw, PerformanceSettingsJsonData);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a log line is written. The data passed in is not written again.
                RPCSuiteLog.WriteLogFile("Performance Codec- - CreateJsonPerformanceSettingFiles retries");
            }
        }
        /// <summary>
        /// Loads and deserializes the settings file. The result and b_Read together tell callers
        /// which of three cases happened. Data returned with b_Read true means the file was parsed.
        /// Null with b_Read true means the file is missing, or its JSON was the literal null. Null
        /// with b_Read false means five attempts all threw. The Update methods build a fresh object
        /// only in the second case.
        /// </summary>
        public PerformanceSettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            int i_Retry = 0;
            // Each attempt either returns or, after a failure, sleeps and repeats. The loop ends
            // through one of the return statements.
            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonData;
                        PerformanceSettingsJsonData = null;
                        // A missing file is not an error. The method falls through with null data
                        // and still reports b_Read as true.
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader sw = new StreamReader(Settings_PVCodecpath))
                            {
                                PerformanceSettingsJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(sw.ReadToEnd());
                                sw.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        // Reached both after a successful parse and after a missing file, so
                        // b_Read alone does not show whether data came back.
                        b_Read = true;
                        return PerformanceSettingsJsonData;
                    }
                    

                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Codec- - ReadJsonSettingsFile  retries");
                    // Counts failed attempts. After failures 1 to 4 the loop sleeps 500 ms and
                    // tries again, so the fifth failure ends it. That makes five reads in all and
                    // about two seconds of waiting.
                    i_Retry++;
                    if (i_Retry < 5)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }

                    // Lets callers tell a failed read from a missing file, so they do not
                    // overwrite an existing file with defaults.
                    b_Read = false;
                    return null;
                }
            }
        }
        /// <summary>
        /// Stores emailAddress in the registration section. When the file is missing, it creates a
        /// new settings object holding only that address. If the file could not be read, nothing is
        /// written.
        /// </summary>
        public void UpdateJsonSettingRegistrationEmailAddress(string emailAddress)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                // If the parsed file has no registration object, the next line throws. The error
                // is logged and nothing is written.
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.emailAddress = emailAddress;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    // False means the read failed five times. The file is then left as it is,
                    // rather than replaced by a near-empty object.
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.registration.emailAddress = emailAddress;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationEmailAddress [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Stores the broker server address in registration.brokerServer. The same read, modify and
        /// write cycle is used as for the email address.
        /// </summary>
        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            try
            {
                if (brokerServer != null)
                {
                    brokerServer = "wss://" + brokerServer;
                }
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.brokerServer = brokerServer;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.registration.brokerServer = brokerServer;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationBrokerServer [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Sets registration.userName and registration.emailAddress together. For a non-null
        /// argument, the user name comes from RPCSettings.ini and the argument is stored as the
        /// email address. For a null argument, both are set to null.
        /// </summary>
        public void UpdateJsonSettingRegistrationUserName(string userName)
        {
            try
            {
                string s_bulk = "";
                // The INI file is read before the settings file. Its result is used only when
                // userName is not null.
                IniFile ini = new IniFile("RPCSettings.ini");

                s_bulk = ini?.Read("Username", "DesktopIconClick");
                // A two-step lookup: the value returned by the first Read, made with "Username"
                // and "DesktopIconClick", is passed as the first argument of a second Read with
                // "AT". The second result is what gets stored as the user name.
                s_bulk = ini?.Read(s_bulk, "AT");

                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);

                if (PerformanceSettingsJsonData != null)
                {
                    // With a non-null argument, userName holds the INI value and emailAddress
                    // holds the argument.
                    if (userName != null)
                    {

                        PerformanceSettingsJsonData.registration.userName = s_bulk;
                        PerformanceSettingsJsonData.registration.emailAddress = userName;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        // Here userName is null, so both registration fields are cleared.
                        PerformanceSettingsJsonData.registration.userName = userName;
                        PerformanceSettingsJsonData.registration.emailAddress = userName;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    // The missing-file case follows the same two branches, but writes them into a
                    // freshly built settings object.
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        if (userName != null)
                        {

                            PerformanceSettingsJsonData.registration.userName = s_bulk;
                            PerformanceSettingsJsonData.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            PerformanceSettingsJsonData.registration.userName = userName;
                            PerformanceSettingsJsonData.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationUserName [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Stores machineID in the registration section. It uses the usual read, modify and write
        /// cycle, including the fresh object for a missing file.
        /// </summary>
        public void UpdateJsonSettingRegistrationMachineID(string machineID)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.machineID = machineID;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.registration.machineID = machineID;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationMachineID [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Stores token in the registration section. It uses the same cycle and error handling as
        /// the other registration setters.
        /// </summary>
        public void UpdateJsonSettingRegistrationToken(string token)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.token = token;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.registration.token = token;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRegistrationToken [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Writes inactivityTimeout at the top level of the settings object. The value is stored
        /// without range checks, so zero or a negative number is kept as given.
        /// </summary>
        public void UpdateJsonSettingInactiveTimeOut(int inactiveTimeOut)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.inactivityTimeout = inactiveTimeOut;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.inactivityTimeout = inactiveTimeOut;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsInactiveTimeOut [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Writes recordingFilePath at the top level of the settings object. The path is stored as
        /// given, with no existence check.
        /// </summary>
        public void UpdateJsonSettingRecordingFilePath(string recordingFilePath)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.recordingFilePath = recordingFilePath;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.recordingFilePath = recordingFilePath;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRecordingFilePath [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Writes the isRegistrationValid flag at the top level of the settings object. It uses the
        /// same cycle as the other setters.
        /// </summary>
        public void UpdateJsonSettingIsRegistrationValid(bool isRegistrationValid)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.isRegistrationValid = isRegistrationValid;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        PerformanceSettingsJsonData.isRegistrationValid = isRegistrationValid;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsIsRegistrationValid [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Sets the remember flag of the session entry whose machineID equals MachineId, creating
        /// the entry if needed. Only the exact string "1" means true. Any other value, including
        /// null, stores false and also clears personalKey, userName and password for that machine.
        /// </summary>
        public void UpdateJsonSettingAuthenticationRemember(string MachineId, string remember)
        {
            try
            {
                
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    // Each Where(...).FirstOrDefault() call searches the list again and acts on
                    // the first match. If two entries share a machineID, only the first one is
                    // ever changed. A file without a session list makes this throw, and the error
                    // is logged.
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                        .FirstOrDefault() != null)
                    {
                        // An entry loaded from the file can lack an authentication object, so one
                        // is created before any field is set.
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication = new authentication();
                        }
                        // A plain string comparison, so "true" or " 1" count as not remembering.
                        if (remember == "1")
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.remember = true;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            // Turning remember off also wipes all stored credentials for this
                            // machine in the same write.
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.remember = false;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.personalKey = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.userName = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.password = null;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                    }
                    else
                    {
                        // No entry matched, so a new entry is built for this machine with a fresh
                        // authentication object.
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        if (remember == "1")
                        {
                            sessionSettings.authentication.remember = true;
                            // This write happens before the new entry is added, so it stores the
                            // settings without it. The entry reaches the file only through the
                            // write after the Add below.
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            sessionSettings.authentication.remember = false;
                            sessionSettings.authentication.personalKey = null;
                            sessionSettings.authentication.userName = null;
                            sessionSettings.authentication.password = null;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        // After the Add, the list includes the new entry, and the following write
                        // stores it.
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    // Missing file: one new settings object holds just this machine's entry, and
                    // it is written once.
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        if (remember == "1")
                        {
                            sessionSettings.authentication.remember = true;
                        }
                        else
                        {
                            sessionSettings.authentication.remember = false;
                            sessionSettings.authentication.personalKey = null;
                            sessionSettings.authentication.userName = null;
                            sessionSettings.authentication.password = null;
                        }
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationRemember [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Stores an encrypted personal key in the session entry for MachineId, creating the entry
        /// if needed. An empty string stores null instead of an encrypted value.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string MachineId, string personalKey)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                        .FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication = new authentication();
                        }
                        // Only string.Empty counts as empty. A null key goes into AESEncrypted,
                        // and what is stored then depends on how PKencrypt handles null.
                        if (personalKey != string.Empty)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.personalKey = AESEncrypted(personalKey);
                        }
                        else
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                               .FirstOrDefault().authentication.personalKey = null;
                        }
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData); 
                    }
                    else
                    {
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        if (personalKey != string.Empty)
                        {
                            sessionSettings.authentication.personalKey = AESEncrypted(personalKey);
                        }
                        else
                        {
                            sessionSettings.authentication.personalKey = null;
                        }
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    // On the missing-file path the key is encrypted without the empty-string
                    // check, so an empty key is passed to AESEncrypted as well.
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        sessionSettings.authentication.personalKey = AESEncrypted(personalKey);
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPersonalKey [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Passes the input to CryptLib.PKencrypt with a fixed second argument and an empty third
        /// argument, and returns the result. If that call throws, only the exception message is
        /// logged and string.Empty is returned. A failed encryption therefore stores an empty value
        /// rather than stopping the update.
        /// </summary>
        public string AESEncrypted(string personalKey)
        {
            string EncryptPWD = string.Empty;
            try
            {
                CryptLib _crypt = new CryptLib();
                // A new CryptLib is created on every call. Nothing is cached between calls.
                EncryptPWD = _crypt.PKencrypt(personalKey, "YOUR_ENCRYPTION_KEY", string.Empty);
                return EncryptPWD;
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-AESEncrypted [" + ex.Message + "]");
                return EncryptPWD;
            }
        }
        /// <summary>
        /// Stores the encrypted userName in the session entry for MachineId. The entry and its
        /// authentication object are created if they are missing. The value always goes through
        /// AESEncrypted, with no empty-string check.
        /// </summary>
        public void UpdateJsonSettingAuthenticationUserName(string MachineId, string userName)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                        .FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication = new authentication();
                        }
                        // Only the userName field is replaced. Other authentication fields of the
                        // matched entry keep their values.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.userName = AESEncrypted(userName);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        sessionSettings.authentication.userName = AESEncrypted(userName);
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        sessionSettings.authentication.userName = AESEncrypted(userName);
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationUserName [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Stores the encrypted password in the session entry for MachineId. The lookup and
        /// creation steps match UpdateJsonSettingAuthenticationUserName.
        /// </summary>
        public void UpdateJsonSettingAuthenticationPassword(string MachineId, string password)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                        .FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication = new authentication();
                        }
                        // Only the password field changes. The remember flag and the other
                        // credentials of the entry stay as they were.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                                .FirstOrDefault().authentication.password = AESEncrypted(password);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        sessionSettings.authentication.password = AESEncrypted(password);
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonData.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                        SessionSettings sessionSettings = new SessionSettings();
                        sessionSettings.machineID = MachineId;
                        sessionSettings.authentication = new authentication();
                        sessionSettings.authentication.password = AESEncrypted(password);
                        PerformanceSettingsJsonData.sessionSettings.Add(sessionSettings);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPassword [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Applies one session entry from the caller to the file. If the file is missing or
        /// unreadable, nothing is written: this method, unlike the setters above, has no branch for
        /// a missing file.
        /// </summary>
        public void UpdateJsonSettingAuthentication(SessionSettings SessionSettingsDetails)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    // A null argument removes all session entries and keeps the registration and
                    // top-level settings.
                    if (SessionSettingsDetails == null)
                    {
                        if(PerformanceSettingsJsonData.sessionSettings != null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Clear();
                        }
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        // Entries are matched on the caller's machineID. A matching entry is not
                        // replaced by the passed object.
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                       .FirstOrDefault() != null)
                        {
                            if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication == null)
                            {
                                PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication = new authentication();
                            }
                            // For an existing entry, the passed credentials are not copied.
                            // Instead, remember is set to true and userName, password and
                            // personalKey are cleared.
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication.remember = true;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication.userName = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication.password = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID)
                                .FirstOrDefault().authentication.personalKey = null;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            // The caller's object is added as given, with whatever authentication
                            // data it carries, and no encryption is applied here.
                            PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDetails);
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Replaces the whole session list with the given entries in a single write. The file must
        /// already exist and parse, otherwise nothing happens.
        /// </summary>
        public void UpdateJsonSettingAuthenticationForExisting(List<SessionSettings> SessionSettingsDetails)
        {

            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    // An empty list leaves the stored sessions unchanged rather than clearing
                    // them. A null list throws here, and the error is logged.
                    if (SessionSettingsDetails.Count() > 0)
                    {
                        PerformanceSettingsJsonData.sessionSettings.Clear();
                        PerformanceSettingsJsonData.sessionSettings.AddRange(SessionSettingsDetails);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// Blanks the stored userName and password for MachineId. Nothing is written when the file
        /// cannot be read or no entry matches.
        /// </summary>
        public void UpdateJsonSettingAuthenticationUserNamePasswordForInvalid(string MachineId)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out b_Read);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                       .FirstOrDefault() != null)
                    {
                        // These fields are set to string.Empty, whereas other methods clear
                        // credentials with null. If the entry has no authentication object, this
                        // line throws, the error is logged, and nothing is written.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication.userName = string.Empty;
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId)
                            .FirstOrDefault().authentication.password = string.Empty;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPassword [" + ex.ToString() + "]");
            }
        }

    }
}
