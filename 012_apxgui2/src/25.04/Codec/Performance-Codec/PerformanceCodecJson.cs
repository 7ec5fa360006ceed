/*
 * Stores one settings document as a JSON file in a folder two directory levels above App.dataPath,
 * reached through a single shared instance. The document holds registration details, an inactivity
 * timeout, a recording path, a registration-valid flag and a list of per-machine session settings
 * with their authentication data. Each update follows the same read-modify-write path:
 * ReadJsonSettingsFile loads the whole file with up to five attempts, the method changes one part,
 * and CreateJsonPerformanceSettingFiles writes the whole object back over the file. When no file
 * exists, most updates build a fresh default document holding just the new value; when the read
 * fails, they change nothing. Per-machine user names, passwords and personal keys pass through
 * AESEncrypted before they are stored.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using ObbeZa;
using System.Net.NetworkInformation;
using Odyssey;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace PerformanceCodec
{
    using CryptLib = global::CryptLib.CryptLib;
    /// <summary>
    /// Singleton wrapper around the settings file; every public update re-reads the file first, so
    /// values written by earlier calls are kept unless the method itself replaces them.
    /// </summary>
    public class PerformanceCodecJson
    {          
        /// <summary>
        /// Guards creation of the singleton in the Instance getter.
        /// </summary>
        private static object _lockMoveObject = new object();
        /// <summary>
        /// Lazily filled by Instance; stays null until the first access.
        /// </summary>
        private static PerformanceCodecJson instance = null;
        /// <summary>
        /// Drops the last backslash segment of App.dataPath, e.g. "C:\A\B\C" becomes "C:\A\B".
        /// App.dataPath must contain a backslash, or LastIndexOf returns -1, Substring throws, and
        /// the type fails to initialize.
        /// </summary>
        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\"));
        /// <summary>
        /// Drops one more segment, so "C:\A\B" becomes "C:\A"; tempPath therefore also needs a
        /// backslash.
        /// </summary>
        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
        /// <summary>
        /// Settings folder under the trimmed path, ending in a backslash so a file name can be
        /// appended directly.
        /// </summary>
        public static string pathForPVCodecJson = (pathForCodec) + "\\RemotePC Performance Viewer\\";

        /// <summary>
        /// Full path of the JSON file that every read and write in this class uses.
        /// </summary>
        public string Settings_PVCodecpath = pathForPVCodecJson + "settings.json";

        /// <summary>
        /// Held while the file is rewritten, so two writes through this class never run at once.
        /// </summary>
        static object lockMethodCreateJsonPerformanceSettingFiles = new object();
        /// <summary>
        /// Held while the file is read; it is a separate object from the write lock.
        /// </summary>
        static object lockMethodReadJsonSettingsFile = new object();

        /// <summary>
        /// Private so the only way to get an object is the Instance property.
        /// </summary>
        private PerformanceCodecJson() { }          
                
                
        /// <summary>
        /// Returns the shared object, creating it on first access while holding _lockMoveObject.
        /// Any exception is logged and the current field value is returned, which may still be
        /// null.
        /// </summary>
        public static PerformanceCodecJson Instance
        {
            get
            {
                try
                {
                    // The null test runs before the lock is taken; creation itself happens inside
                    // it.
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            instance = new PerformanceCodecJson();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ Performance Codec-Instance [" + Ex.ToString() + "]");
                }
                return instance;
            }
        }


        /// <summary>
        /// Creates a default settings file with an empty session list and an empty registration if
        /// none exists yet; an existing file is left unchanged. The update methods can also create
        /// the file themselves, so calling this first is not required for them to work.
        /// </summary>
        public void JsonForPerformanceCodecSettings()
        {
            try
            {
                // An existing file is only logged, never reset to defaults.
                if (File.Exists(Settings_PVCodecpath))
                {
                    RPCFTLog.WriteLogFile("JsonForCodecSettings File Already Exits");
                }
                else
                {
                    // Both lists and the registration object are set up front so later updates can
                    // write into them without null checks.
                    PerformanceSettingsJsonData PerformanceSettingsJsonData = new PerformanceSettingsJsonData();
                    PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                    PerformanceSettingsJsonData.registration = new PerformanceRegistration();

                    // Both branches end in the same state, since CreateJsonPerformanceSettingFiles
                    // also creates the folder when it is missing.
                    if (Directory.Exists(pathForPVCodecJson))
                    {
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        RPCFTLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New File");
                    }
                    else
                    {
                        Directory.CreateDirectory(pathForPVCodecJson);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        RPCFTLog.WriteLogFile("Performance Codec-JsonForCodecSettings Create New Dir/File");
                    }
                }
            }

            catch (Exception)
            {
                // The catch only logs; the method returns without rethrowing, so the caller gets
                // no signal that the file was not created.
                RPCFTLog.WriteLogFile("Performance Codec- - JsonForCodecSettings  retries");
            }
        }      

        /// <summary>
        /// Serializes the whole document and replaces the file's full contents under the write
        /// lock. It is the only writer in this class, so every update passes through it.
        /// </summary>
        private void CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData PerformanceSettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles)
                {
                    // Recreates the folder if it was removed after startup, so the StreamWriter
                    // below can open the path.
                    if (!Directory.Exists(pathForPVCodecJson))
                    {
                        System.IO.Directory.CreateDirectory(pathForPVCodecJson);
                    }

                    // StreamWriter with only a path creates the file or truncates an existing one,
                    // so the file always holds exactly the passed object.
                    using (StreamWriter file = new StreamWriter(Settings_PVCodecpath))
                    {
                        // Uses a default JsonSerializer, so null members are written out as JSON
                        // nulls rather than left out.
                        new JsonSerializer().Serialize(file, PerformanceSettingsJsonData);
                        file.Flush();
                        file.Close();
                    }
                }

            }
            catch (Exception)
            {
                // Failures are logged and swallowed; callers cannot tell whether the write
                // happened.
                RPCFTLog.WriteLogFile("Performance Codec- - CreateJsonPerformanceSettingFiles retries");
            }
        }
              

        /// <summary>
        /// Loads the settings file and reports through b_Read whether the read itself succeeded.
        /// Outcomes are: file present gives the deserialized object with b_Read true; file absent
        /// gives null with b_Read true; repeated exceptions give null with b_Read false. Callers
        /// tell "no file yet" from "could not read" by checking b_Read when the result is null.
        /// </summary>
        public PerformanceSettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            // Counts failed attempts; five failures end the loop.
            int attemptcount = 0;
            while (true)
            {
                try
                {
                    // The lock is released when an exception leaves this block, so the sleep in
                    // the catch happens without holding it.
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        PerformanceSettingsJsonData JsonData = null;
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader file = new StreamReader(Settings_PVCodecpath))
                            {
                                // The whole file is read into a string before it is parsed, so a
                                // partly written or malformed file makes this line throw and go to
                                // the retry path.
                                JsonData = JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(file.ReadToEnd());

                                file.Close();
                            }
                        }
                        else
                        {
                            // A missing file is not an error: JsonData stays null and b_Read is
                            // still set to true below.
                            RPCFTLog.WriteLogFile("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        // Reached both when the file was parsed and when it was absent.
                        b_Read = true;
                        return JsonData;
                    }
                }
                catch (Exception)
                {
                    RPCFTLog.WriteLogFile("Codec- - ReadJsonSettingsFile  retries");
                    // Retry trace: failures 1 to 4 each sleep 500 ms and loop again; failure 5
                    // makes attemptcount 5, which is not below 5, so the loop breaks after five
                    // attempts and about two seconds of waiting.
                    attemptcount++;
                    if (attemptcount < 5)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    else
                        break;
                }
            }
            // Reached only after the fifth failed attempt; null with false tells callers to leave
            // the file alone.
            b_Read = false;
            return null;
        }

        /// <summary>
        /// Sets registration.emailAddress and rewrites the file. This is the template the other
        /// single-field updates follow: change the loaded document, or build a default one when the
        /// file is missing, or do nothing when the read failed.
        /// </summary>
        public void UpdateJsonSettingRegistrationEmailAddress(string emailAddress)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    // Assumes the stored JSON has a registration object; if it is null, the
                    // NullReferenceException is caught and logged below and nothing is written.
                    PerformanceSettingsJsonData.registration.emailAddress = emailAddress;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    // Null data with Is_Success true means the file does not exist, so a new
                    // default document holding only this value is written. Null with false means
                    // the read failed, and the update is dropped so an unreadable file is not
                    // overwritten.
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.registration.emailAddress = emailAddress;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationEmailAddress [" + Ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            try
            {
                if(brokerServer != null)
                {
                    brokerServer = "wss://" + brokerServer;
                }
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.brokerServer = brokerServer;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.registration.brokerServer = brokerServer;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationBrokerServer [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Writes the registration user name and email address together. A non-null argument stores
        /// an account type read from RPCSettings.ini as userName and the argument as emailAddress;
        /// a null argument clears both fields.
        /// </summary>
        public void UpdateJsonSettingRegistrationUserName(string userName)
        {
            try
            {
                string AccountType = "";
                // The INI lookup runs before the JSON read on every call, even when userName is
                // null and the result is not used.
                var iniFileData = new IniFile("RPCSettings.ini");
                // First lookup uses "Username" and "DesktopIconClick"; its result becomes the
                // first argument of the second lookup.
                var UserName = iniFileData?.Read("Username", "DesktopIconClick");
                // The value found under "AT" for that user name becomes AccountType, the value
                // later stored as registration.userName.
                AccountType = iniFileData?.Read(UserName, "AT");

                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    if (userName != null)
                    {
                        // The registration userName field gets AccountType, not the userName
                        // argument; the argument goes into emailAddress.
                        PerformanceSettingsJsonData.registration.userName = AccountType;
                        PerformanceSettingsJsonData.registration.emailAddress = userName;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        // userName is null on this branch, so both fields are set to null.
                        PerformanceSettingsJsonData.registration.userName = userName;
                        PerformanceSettingsJsonData.registration.emailAddress = userName;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    // Same default-document rule as the other updates: build one only when the
                    // file was missing, never after a failed read.
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();
                        if (userName != null)
                        {
                            PerformanceSettingsJsonDataDefault.registration.userName = AccountType;
                            PerformanceSettingsJsonDataDefault.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                        }
                        else
                        {
                            PerformanceSettingsJsonDataDefault.registration.userName = userName;
                            PerformanceSettingsJsonDataDefault.registration.emailAddress = userName;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                        }
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationUserName [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets registration.machineID with the same read-modify-write pattern as the email update;
        /// a missing file gets a default document holding only this ID.
        /// </summary>
        public void UpdateJsonSettingRegistrationMachineID(string machineID)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.machineID = machineID;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.registration.machineID = machineID;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingRegistrationMachineID [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets registration.token; a null token clears it, and a failed read leaves the file
        /// untouched.
        /// </summary>
        public void UpdateJsonSettingRegistrationToken(string token)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.registration.token = token;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.registration.token = token;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRegistrationToken [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the top-level inactivityTimeout; the value is stored as given, with no range check,
        /// so zero or negative numbers are written too.
        /// </summary>
        public void UpdateJsonSettingInactiveTimeOut(int inactiveTimeOut)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.inactivityTimeout = inactiveTimeOut;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.inactivityTimeout = inactiveTimeOut;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsInactiveTimeOut [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the top-level recordingFilePath as given; the path is not checked to exist.
        /// </summary>
        public void UpdateJsonSettingRecordingFilePath(string recordingFilePath)
        {

            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.recordingFilePath = recordingFilePath;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.recordingFilePath = recordingFilePath;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsRecordingFilePath [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the top-level isRegistrationValid flag, with the usual default document when the
        /// file is missing.
        /// </summary>
        public void UpdateJsonSettingIsRegistrationValid(bool isRegistrationValid)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    PerformanceSettingsJsonData.isRegistrationValid = isRegistrationValid;
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();

                        PerformanceSettingsJsonDataDefault.isRegistrationValid = isRegistrationValid;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }

            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsIsRegistrationValid [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets the remember flag in the session entry for MachineId. Only the exact string "1"
        /// turns it on; any other value, including null, turns it off and clears the stored
        /// personal key, user name and password for that machine. A machine with no entry gets a
        /// new one.
        /// </summary>
        public void UpdateJsonSettingAuthenticationRemember(string MachineId, string remember)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    // Entries are matched by machineID, and FirstOrDefault picks the first match,
                    // so duplicate IDs in the file only ever have their first entry changed. A
                    // null sessionSettings in the file throws here and is caught below.
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                    {
                        // Entries loaded from older or hand-edited files may lack an
                        // authentication object; one is created so the fields below can be set.
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new authentication();
                        }                       
                        if (remember == "1")
                        {
                          
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = true;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            // Turning remember off also removes the saved credentials, so nothing
                            // stays stored for a machine that is no longer remembered.
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.remember = false;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = null;
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = null;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                    }
                    else
                    {
                        // New entry for a machine that is not yet in the list.
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        if (remember == "1")
                        {                           
                            SessionSettingsDefault.authentication.remember = true;
                            // This write runs before the new entry is added, so it stores the
                            // document without it; the write after the Add below is the one that
                            // includes it.
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        else
                        {
                            SessionSettingsDefault.authentication.remember = false;
                            SessionSettingsDefault.authentication.personalKey = null;
                            SessionSettingsDefault.authentication.userName = null;
                            SessionSettingsDefault.authentication.password = null;
                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        }
                        // After the entry is appended, the whole document is written again, so the
                        // file ends with the new machine's entry.
                        PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (Is_Success)
                    {
                        // No file yet: a fresh document with a single session entry for MachineId
                        // is written.
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        if (remember == "1")
                        {
                            SessionSettingsDefault.authentication.remember = true;
                        }
                        else
                        {
                            SessionSettingsDefault.authentication.remember = false;
                            SessionSettingsDefault.authentication.personalKey = null;
                            SessionSettingsDefault.authentication.userName = null;
                            SessionSettingsDefault.authentication.password = null;
                        }
                        PerformanceSettingsJsonDataDefault.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationRemember [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Stores an encrypted personal key in the session entry for MachineId, creating the entry
        /// or the whole document as needed. An empty string clears the key to null instead of
        /// encrypting it.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string MachineId, string personalKey)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new authentication();
                        }
                        // Only string.Empty takes the clearing branch; a null key is not equal to
                        // string.Empty and goes to AESEncrypted.
                        if (personalKey != string.Empty)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = AESEncrypted(personalKey);
                        }
                        else
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                        }

                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        if (personalKey != string.Empty)
                        {
                            SessionSettingsDefault.authentication.personalKey = AESEncrypted(personalKey);
                        }
                        else
                        {
                            SessionSettingsDefault.authentication.personalKey = null;
                        }
                        // New machine entries are appended at the end of the list, so existing
                        // entries keep their order.
                        PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        // Unlike the branches above, this path passes the key to AESEncrypted even
                        // when it is empty.
                        SessionSettingsDefault.authentication.personalKey = AESEncrypted(personalKey);
                        PerformanceSettingsJsonDataDefault.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPersonalKey [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Passes the text to CryptLib.PKencrypt with a fixed key string and an empty third
        /// argument, and returns the result. If encryption throws, the message is logged and
        /// string.Empty is returned, so callers store an empty value instead of failing.
        /// </summary>
        public string AESEncrypted(string personalKey)
        {
            // Starts empty so the catch block has a defined value to return.
            string Encrypted = string.Empty;
            try
            {
                var result = new CryptLib();

                Encrypted = result.PKencrypt(personalKey, "<ENCRYPTION_KEY>", string.Empty);

                return Encrypted;
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-AESEncrypted [" + Ex.Message + "]");
                return Encrypted;
            }
        }

        /// <summary>
        /// Stores the encrypted user name in the session entry for MachineId. It adds the entry, or
        /// a whole default document when the file is missing, and changes nothing after a failed
        /// read.
        /// </summary>
        public void UpdateJsonSettingAuthenticationUserName(string MachineId, string userName)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                    {
                        // As in the other per-machine updates, a missing authentication object is
                        // created before the field is set.
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new authentication();
                        }
                        // The stored value is whatever AESEncrypted returns, which is an empty
                        // string if encryption failed.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = AESEncrypted(userName);

                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        SessionSettingsDefault.authentication.userName = AESEncrypted(userName);

                        PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        SessionSettingsDefault.authentication.userName = AESEncrypted(userName);
                        PerformanceSettingsJsonDataDefault.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationUserName [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Stores the encrypted password in the session entry for MachineId, following the same
        /// steps as the user name update.
        /// </summary>
        public void UpdateJsonSettingAuthenticationPassword(string MachineId, string password)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new authentication();
                        }
                        // The plain password is never written; only the AESEncrypted result
                        // reaches the file.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = AESEncrypted(password);

                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        SessionSettingsDefault.authentication.password = AESEncrypted(password);

                        PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
                else
                {
                    if (Is_Success)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonDataDefault = new PerformanceSettingsJsonData();
                        PerformanceSettingsJsonDataDefault.registration = new PerformanceRegistration();
                        PerformanceSettingsJsonDataDefault.sessionSettings = new List<SessionSettings>();
                        SessionSettings SessionSettingsDefault = new SessionSettings();
                        SessionSettingsDefault.machineID = MachineId;
                        SessionSettingsDefault.authentication = new authentication();
                        SessionSettingsDefault.authentication.password = AESEncrypted(password);
                        PerformanceSettingsJsonDataDefault.sessionSettings.Add(SessionSettingsDefault);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonDataDefault);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPassword [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Applies one machine's session settings. A null argument clears every session entry. A
        /// known machine has remember set to true and its credentials cleared, with the other
        /// fields of the argument ignored. An unknown machine has the argument object appended as
        /// is. Nothing happens when the file is missing or unreadable.
        /// </summary>
        public void UpdateJsonSettingAuthentication(SessionSettings SessionSettingsDetails)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null)
                {
                    // A null argument means "forget all machines": the list is emptied and
                    // written, and the method returns early.
                    if(SessionSettingsDetails == null)
                    {
                        // Guards against a document whose sessionSettings is null, so the empty
                        // state is still written.
                        if (PerformanceSettingsJsonData.sessionSettings != null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Clear();
                        }
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                        return;
                    }


                    // A null sessionSettings list in the file throws here and is caught below,
                    // leaving the file unchanged.
                    if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault() != null)
                    {
                        if (PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication == null)
                        {
                            PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication = new authentication();
                        }

                        // For a known machine only the authentication fields are reset here;
                        // machineID and any other stored settings stay as they were in the file.
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication.remember = true;
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication.userName = null;
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication.password = null;
                        PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == SessionSettingsDetails.machineID).FirstOrDefault().authentication.personalKey = null;
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                    else
                    {
                        // For a new machine, the caller's object is stored as is, including any
                        // credentials it already carries.
                        PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDetails);
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces the whole session list with the given entries and rewrites the file. An empty
        /// list changes nothing, and a null list throws in Count() and is logged, so this method
        /// can never clear all sessions.
        /// </summary>
        public void UpdateJsonSettingAuthenticationForExisting(List<SessionSettings> SessionSettingsDetails)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                if (PerformanceSettingsJsonData != null && SessionSettingsDetails.Count() > 0)
                {
                    // Clear then AddRange keeps the list object loaded from the file and fills it
                    // with the caller's entries in the caller's order.
                    PerformanceSettingsJsonData.sessionSettings.Clear();
                    PerformanceSettingsJsonData.sessionSettings.AddRange(SessionSettingsDetails);
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                }           
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + Ex.ToString() + "]");
            }
        }

        /// <summary>
        /// Blanks the stored user name and password for MachineId to empty strings, leaving
        /// remember and personalKey untouched. Nothing happens if the file is missing, the read
        /// fails or the machine has no entry.
        /// </summary>
        public void UpdateJsonSettingAuthenticationUserNamePasswordForInvalid(string MachineId)
        {
            try
            {
                bool Is_Success = false;
                PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out Is_Success);
                // The && stops before the lookup when the read returned null, so a missing file
                // does not throw here.
                if (PerformanceSettingsJsonData != null && PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                {
                    // Assumes the entry has an authentication object; if it is null, the exception
                    // is logged and the file stays unchanged.
                    PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.userName = string.Empty;
                    PerformanceSettingsJsonData.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.password = string.Empty;
                    // Empty strings are written here instead of the nulls used by the other
                    // clearing paths, so the JSON holds "" for these two fields.
                    CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);                  
                }
            }
            catch (Exception Ex)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPassword [" + Ex.ToString() + "]");
            }
        }

    }
}
