/*
 * Stores per-machine session settings and saved credentials in a JSON file two folders above
 * App.dataPath. The methods that change the file follow one cycle: ReadJsonSettingsFile loads the
 * whole file into a PerformanceSettingsJsonData, the method edits its sessionSettings list in
 * memory, and CreateJsonPerformanceSettingFiles overwrites the file with the result. Secret fields
 * are encrypted before saving, with AESEncrypted for the main fields and PerformanceV2's encryptV2
 * for personalKeyV2. Most errors are logged and swallowed, so callers get no signal that a save
 * failed. The classes after the codec define the JSON shape that Json.NET reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using ObbeZa;
using PerformanceV2 = ViewerHostKeyPopup.PerformanceV2;

namespace PerformanceCodec
{
    using CryptLib = global::CryptLib.CryptLib;
    public class PerformanceCodecJson
    {
        /// <summary>
        /// Guards creation of the single instance in Instance.
        /// </summary>
        private static object _lockMoveObject = new object();
        private static PerformanceCodecJson instance = null;

        /// <summary>
        /// Private, so instances come only from the Instance property.
        /// </summary>
        private PerformanceCodecJson()
        {
        }
        public static PerformanceCodecJson Instance
        {
            get
            {
                try
                {
                    // Creates the instance the first time it is requested while null, and returns
                    // the stored one afterwards.
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            instance = new PerformanceCodecJson();

                        }
                    }
                    return instance;
                }
                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Exception @ Performance Codec-Instance [" + e.ToString() + "]");
                    return instance; ;
                }
            }
        }

        /// <summary>
        /// An instance field built from the static path below. Static fields are initialized before
        /// any instance exists, so pathForPVCodecJson is always set by the time this runs.
        /// </summary>
        public string Settings_PVCodecpath = pathForPVCodecJson + "settings.json";

        /// <summary>
        /// Removes the last path segment from App.dataPath, and the next line removes one more. For
        /// example, C:\A\B\C gives tempPath C:\A\B and pathForCodec C:\A. dataPath needs at least
        /// two backslashes, otherwise Substring gets -1 and the type fails to initialize.
        /// </summary>
        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\"));
        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));
        /// <summary>
        /// Folder that holds settings.json; it is created on the first write if it does not exist.
        /// </summary>
        public static string pathForPVCodecJson = pathForCodec + "\\CalvaBex Performance Viewer\\";

        /// <summary>
        /// Separate locks for writing and reading; each one only serializes calls to its own
        /// method.
        /// </summary>
        static object lockMethodCreateJsonPerformanceSettingFiles = new object();
        static object lockMethodReadJsonSettingsFile = new object();


        /// <summary>
        /// Overwrites settings.json with the full serialized object each time, so anything the
        /// caller leaves out of the object is lost from the file. Failures are logged and not
        /// rethrown.
        /// </summary>
        void CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData PerformanceSettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles)
                {
                    if (!Directory.Exists(pathForPVCodecJson))
                    {
                        Directory.CreateDirectory(pathForPVCodecJson);
                    }
                    using (StreamWriter sw = new StreamWriter(Settings_PVCodecpath))
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        // Default serializer settings: no indentation, and null members are
                        // written out as null.
                        JsonSerializer serializer = new JsonSerializer();
                        serializer.Serialize(writer, PerformanceSettingsJsonData);
                        writer.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Performance Codec- - CreateJsonPerformanceSettingFiles retries : " + e.ToString());
            }
        }

        //Performance Settings Json 
        public PerformanceSettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            // Tries up to five times to read and deserialize settings.json, sleeping 500 ms after
            // each of the first four failures, about 2 s in all. b_Read is true whenever a read
            // completed, even if the file was missing and null is returned, and false only after
            // all five attempts threw.
            int RetryReadJaonPerformance = 0;

            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        PerformanceSettingsJsonData data = null;
                        if (File.Exists(Settings_PVCodecpath))
                        {
                            using (StreamReader sr = new StreamReader(Settings_PVCodecpath))
                            {
                                data = JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(sr.ReadToEnd());
                                sr.Close();
                            }
                        }
                        else
                        {
                            // A missing file is not an error: the method returns null with b_Read
                            // true, which UpdateJsonSettingPersonalKey takes as leave to create a
                            // new file.
                            RPCFTLog.WriteLogFile("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        b_Read = true;
                        return data;
                    }
                }

                catch (Exception e)
                {
                    RPCFTLog.WriteLogFile("Codec- - ReadJsonSettingsFile  retries : " + e.ToString());
                    RetryReadJaonPerformance = RetryReadJaonPerformance + 1;
                    // Failures 1 to 4 sleep and loop again; the fifth returns null with b_Read
                    // false.
                    if (RetryReadJaonPerformance < 5)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {
                        b_Read = false;
                        return null;
                    }
                }
            }


        }

        //Performance Settings Jsons

        public void RemoveJsonSettingAuthenticationOverride(string MachineID, ref PerformanceSettingsJsonData jsonObject1)
        {
            // Removes every entry whose machineID equals MachineID, in memory only; the caller
            // must write the file. A null sessionSettings list makes Where throw, which is caught
            // and logged, leaving the object unchanged.
            try
            {
                PerformanceSettingsJsonData jsonObject = jsonObject1;

                if (jsonObject != null)
                {
                    List<SessionSettings> RemoveSettingsResults = new List<SessionSettings>();
                    // ToList takes a snapshot first, so removing from sessionSettings does not
                    // change the collection being enumerated.
                    RemoveSettingsResults = jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList();
                    RemoveSettingsResults.ForEach(delegate (SessionSettings x)
                    {
                        jsonObject.sessionSettings.Remove(x);
                    });
                }
                jsonObject1 = jsonObject;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Replaces the stored entry for the given machineID with SessionSettingsDetails, or clears
        /// all entries when it is null. Nothing is written when the file is missing or unreadable,
        /// because jsonObject is then null.
        /// </summary>
        public void UpdateJsonSettingAuthentication(SessionSettings SessionSettingsDetails)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out b_Read);

                if (jsonObject != null)
                {
                    if (SessionSettingsDetails == null)
                    {
                        if (jsonObject.sessionSettings != null)
                        {
                            jsonObject.sessionSettings.Clear();
                        }
                        CreateJsonPerformanceSettingFiles(jsonObject);
                        return;
                    }

                    // Removing first leaves at most one entry for this machine after the call,
                    // even if the file held duplicates.
                    RemoveJsonSettingAuthenticationOverride(SessionSettingsDetails.machineID, ref jsonObject);
                    // authentication must not be null here. Otherwise the NullReferenceException
                    // is caught and logged, and the file stays as it was, because the removal
                    // above was only in memory.
                    if (SessionSettingsDetails.authentication.remember)
                    {
                        // The plain key is saved before personalKey is overwritten, so encryptV2
                        // gets the original value rather than the AES output. The caller's
                        // SessionSettings object is changed in place and ends up holding the
                        // encrypted values.
                        string personalkey = SessionSettingsDetails.authentication.personalKey;
                        SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalkey);
                        SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalkey);
                        SessionSettingsDetails.authentication.userName = AESEncrypted(SessionSettingsDetails.authentication.userName);
                        SessionSettingsDetails.authentication.password = AESEncrypted(SessionSettingsDetails.authentication.password);
                        jsonObject.sessionSettings.Add(SessionSettingsDetails);
                    }
                    else
                    {
                        // Without remember, the entry is kept but all four secret fields are
                        // nulled, so no credentials for that machine stay in the file.
                        SessionSettingsDetails.authentication.personalKey = null;
                        SessionSettingsDetails.authentication.personalKeyV2 = null;
                        SessionSettingsDetails.authentication.userName = null;
                        SessionSettingsDetails.authentication.password = null;
                        jsonObject.sessionSettings.Add(SessionSettingsDetails);
                    }
                    CreateJsonPerformanceSettingFiles(jsonObject);


                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + e.ToString() + "]");
            }
        }

        /// <summary>
        /// Sets or clears only the personal key of one machine's entry, leaving its userName,
        /// password and remember values as they are. An empty string clears both key fields, and
        /// any other value, null included, goes to the encryptors.
        /// </summary>
        public void UpdateJsonSettingPersonalKey(string MachineId, string personalKey)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out b_Read);

                if (jsonObject != null)
                {
                    // Only the first entry with this machineID is updated; each repeated
                    // Where/FirstOrDefault finds that same entry again.
                    if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault() != null)
                    {
                        if (jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication == null)
                        {
                            // An entry without an authentication object gets a new one so the key
                            // can be set on it.
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication = new authentication();
                        }

                        if (personalKey != string.Empty)
                        {
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = AESEncrypted(personalKey);
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                        }
                        else
                        {
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKey = null;
                            jsonObject.sessionSettings.Where(a => a.machineID == MachineId).FirstOrDefault().authentication.personalKeyV2 = null;
                        }
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                    else
                    {
                        // With no entry for this machine yet, a new one holding only the key is
                        // appended.
                        SessionSettings SessionSettingsDetails = new SessionSettings();
                        SessionSettingsDetails.machineID = MachineId;
                        SessionSettingsDetails.authentication = new authentication();
                        if (personalKey != string.Empty)
                        {
                            SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalKey);
                            SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                        }
                        else
                        {
                            SessionSettingsDetails.authentication.personalKey = null;
                            SessionSettingsDetails.authentication.personalKeyV2 = null;
                        }
                        jsonObject.sessionSettings.Add(SessionSettingsDetails);
                        CreateJsonPerformanceSettingFiles(jsonObject);
                    }
                }
                else
                {
                    // The file did not exist, because the read succeeded but returned null. A new
                    // file is started with an empty registration and this single entry, and this
                    // branch encrypts personalKey without testing for an empty string. After five
                    // failed reads b_Read is false and nothing is written, so an unreadable file
                    // is not replaced.
                    if (b_Read == true)
                    {
                        PerformanceSettingsJsonData data = new PerformanceSettingsJsonData();
                        data.registration = new PerformanceRegistration();
                        data.sessionSettings = new List<SessionSettings>();

                        SessionSettings SessionSettingsDetails = new SessionSettings();
                        SessionSettingsDetails.machineID = MachineId;
                        SessionSettingsDetails.authentication = new authentication();
                        SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalKey);
                        SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                        data.sessionSettings.Add(SessionSettingsDetails);
                        CreateJsonPerformanceSettingFiles(data);
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthenticationPersonalKey [" + e.ToString() + "]");
            }
        }

        public void UpdateJsonSettingUserCreds(string strMacineID, string strHostDescription, string strUsername, string strPassword)
        {
            // remember is set, so UpdateJsonSettingAuthentication encrypts these values. That
            // method replaces the whole entry, so any personal key saved earlier for this machine
            // becomes the encryption of an empty string.
            SessionSettings SessionSettingsDetails = new SessionSettings()
            {
                authentication = new authentication(),
                machineID = strMacineID
            };

            SessionSettingsDetails.authentication.personalKey = "";
            SessionSettingsDetails.authentication.userName = strUsername;
            SessionSettingsDetails.authentication.password = strPassword;
            SessionSettingsDetails.authentication.remember = true;
            UpdateJsonSettingAuthentication(SessionSettingsDetails);
        }

        /// <summary>
        /// Reads a Base64 value from RPCSettings.ini, decodes its bytes as ASCII, and passes that
        /// text to CryptLib's PKencrypt as the key with an empty third argument. On any failure,
        /// such as a missing or malformed ini value, it logs only the message and returns an empty
        /// string, which callers then store as the field's value.
        /// </summary>
        public string AESEncrypted(string personalKey)
        {
            string Encrypted = string.Empty;

            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                Byte[] b = Convert.FromBase64String(ini.Read("SeaPerformance", "General Settings"));
                string pBkey = Encoding.ASCII.GetString(b);
                CryptLib _crypt = new CryptLib();
                Encrypted = _crypt.PKencrypt(personalKey, pBkey, string.Empty);

                return Encrypted;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-AESEncrypted [" + e.Message.ToString() + "]");
                return Encrypted;
            }
        }

        /// <summary>
        /// Deletes every entry for MachineID from the file itself by reading, removing and writing,
        /// unlike RemoveJsonSettingAuthenticationOverride, which edits an object in memory. A
        /// missing or unreadable file leaves nothing to change.
        /// </summary>
        public void RemoveJsonSettingAuthentication(string MachineID)
        {
            try
            {
                bool b_Read = false;
                PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out b_Read);

                if (jsonObject != null)
                {
                    List<SessionSettings> RemoveSettingsResults = new List<SessionSettings>();
                    RemoveSettingsResults = jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList();
                    RemoveSettingsResults.ForEach(delegate (SessionSettings x)
                    {
                        jsonObject.sessionSettings.Remove(x);
                    });
                    CreateJsonPerformanceSettingFiles(jsonObject);
                    RPCFTLog.WriteLogFile("RemoveJsonSettingAuthentication called for [" + MachineID.ToString() + "]");
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + e.ToString() + "]");
            }
        }
    }
    /// <summary>
    /// Root of settings.json. Members without JsonProperty keep their own names too, so each JSON
    /// key equals the member name. registration is a public field, which Json.NET writes and reads
    /// like the properties.
    /// </summary>
    public class PerformanceSettingsJsonData
    {
        public bool isRegistrationValid { get; set; }
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }
        [JsonProperty(PropertyName = "registration")]
        public PerformanceRegistration registration;
        [JsonProperty(PropertyName = "sessionSettings")]
        public List<SessionSettings> sessionSettings { get; set; }
        [JsonProperty(PropertyName = "userTypeInfo")]
        public userTypeInfo userTypeInfo { get; set; }
        [JsonProperty(PropertyName = "userComputerSettings")]
        public userComputerSettings userComputerSettings { get; set; }
        [JsonProperty(PropertyName = "preferenceSettings")]
        public preferenceSettings preferenceSettings { get; set; }
    }
    public class PerformanceRegistration
    {
        public string emailAddress { get; set; }
        public string brokerServer { get; set; }
        public string userName { get; set; }
        public string machineID { get; set; }
        public string token { get; set; }
    }
    /// <summary>
    /// One saved session per machine, found by machineID.
    /// </summary>
    public class SessionSettings
    {
        public string machineID { get; set; }
        public authentication authentication { get; set; }
    }

    /// <summary>
    /// After a save through the codec, personalKey, userName and password hold AESEncrypted output
    /// and personalKeyV2 holds encryptV2 output. In UpdateJsonSettingAuthentication, remember
    /// decides whether these are kept or nulled.
    /// </summary>
    public class authentication
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// The initializers leave these strings empty rather than null when the JSON omits them,
    /// because Json.NET fills in an object that has already been constructed.
    /// </summary>
    public class userTypeInfo
    {
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;
        public string userType { get; set; } = string.Empty;
    }

    /// <summary>
    /// Only the first four default to empty; the others stay null when the JSON does not contain
    /// them.
    /// </summary>
    public class userComputerSettings
    {
        public string file_transfer { get; set; } = string.Empty;
        public string remote_print { get; set; } = string.Empty;
        public string remote_reboot { get; set; } = string.Empty;
        public string sys_auth { get; set; } = string.Empty;
        public string enable_concurrent_remote_sessions { get; set; }
        public string session_recording { get; set; }
        public string video_chat_presession { get; set; }
        public string remote_sound { get; set; }
        public string in_session_indicator { get; set; }
    }

    public class preferenceSettings
    {
        /// <summary>
        /// Kept as a string and defaults to empty; enable_recording defaults to false when absent.
        /// </summary>
        public string recording_size_limit { get; set; } = string.Empty;
        public bool enable_recording { get; set; }
    }
}
