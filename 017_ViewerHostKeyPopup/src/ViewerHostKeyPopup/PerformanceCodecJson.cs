using System;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Threading;


namespace ViewerHostKeyPopup
{
    using CryptLib = global::CryptLib.CryptLib;

    public class PerformanceCodecJson
    {
        #region JsonCodec

        private static object _lockSingletonObject = new object();
        private static object lockFunction = new object();
        private static PerformanceCodecJson instance = null;

        private PerformanceCodecJson()
        {
        }

        public static PerformanceCodecJson Instance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockSingletonObject)
                        {
                            instance = new PerformanceCodecJson();
                        }
                    }

                    return instance;
                }
                catch (Exception exception)
                {
                    Log.WriteLogFile("Exception @ Performance Codec-Instance [" + exception.ToString() + "]");
                    return instance;
                }
            }
        }


        /// <summary>
        /// Writes the settings data to the json file
        /// 
        /// </summary>
        private static object lockMethodCreateJsonPerformanceSettingFiles = new object();
        private void CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData PerformanceSettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonPerformanceSettingFiles)
                {
                    using (StreamWriter file = new StreamWriter(App.Settings_PVCodecpath))
                    {
                        JsonSerializer JsonSerializer = new JsonSerializer();
                        JsonSerializer.Serialize(file, PerformanceSettingsJsonData);
                        file.Flush();
                        file.Close();
#if DEBUG
                        Log.WriteLogFile("Performance Codec-CreateJsonSettingsFile file is created successfully");
#endif
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLogFile("exception while Performance Codec- - CreateJsonPerformanceSettingFiles  [" + exception.ToString() + "]");
            }

        }

        /// <summary>
        /// Reads the settings json file
        /// 
        /// </summary>
        private static object lockMethodReadJsonSettingsFile = new object();
        public PerformanceSettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            int i_retry = 0;
            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        PerformanceSettingsJsonData PerformanceSettingsJsonData = null;
                        if (File.Exists(App.Settings_PVCodecpath))
                        {
                            using (StreamReader r = new StreamReader(App.Settings_PVCodecpath))
                            {
                                PerformanceSettingsJsonData = JsonConvert.DeserializeObject<PerformanceSettingsJsonData>(r.ReadToEnd());
                                r.Close();
                            }
                        }
                        else
                        {
                            Log.WriteLogFile("Performance Codec-ReadJsonSettingsFile File Doesn't Exits to Read");
                        }

                        b_Read = true;
                        return PerformanceSettingsJsonData;

                    }
                }
                catch (System.Exception x)
                {
                    Log.WriteLogFile("exception while Performance Codec- - ReadJsonSettingsFile  [" + x.ToString() + "]");
                    i_retry++;
                    if (i_retry < 2)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }

                    b_Read = false;
                    return null;
                }

            }
        }


        /// <summary>
        /// Replaces the session settings of a machine in the json file, or clears all session settings when none are given
        /// 
        /// </summary>
        public void UpdateJsonSettingAuthentication(SessionSettings SessionSettingsDetails)
        {
            try
            {
                lock (lockFunction)
                {
                    bool blnresult = false;
                    PerformanceSettingsJsonData PerformanceSettingsJsonData = ReadJsonSettingsFile(out blnresult);
                    if (PerformanceSettingsJsonData != null)
                    {
                        if (SessionSettingsDetails == null)
                        {
                            //User logged out from host side so reset auth to empty except registration
                            if (PerformanceSettingsJsonData.sessionSettings != null)
                            {
                                PerformanceSettingsJsonData.sessionSettings.Clear();
                            }

                            CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                            return;
                        }
                        else
                        {
                            if (PerformanceSettingsJsonData.sessionSettings == null)
                            {
                                PerformanceSettingsJsonData.sessionSettings = new List<SessionSettings>();
                            }
                            RemoveJsonSettingAuthenticationOverride(SessionSettingsDetails.machineID, ref PerformanceSettingsJsonData);
                            if (SessionSettingsDetails.authentication.remember)
                            {
                                string personalKey = SessionSettingsDetails.authentication.personalKey;
                                SessionSettingsDetails.authentication.personalKey = AESEncrypted(personalKey);
                                SessionSettingsDetails.authentication.personalKeyV2 = PerformanceV2.Instance.encryptV2(personalKey);
                                SessionSettingsDetails.authentication.userName = AESEncrypted(SessionSettingsDetails.authentication.userName);
                                SessionSettingsDetails.authentication.password = AESEncrypted(SessionSettingsDetails.authentication.password);
                                PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDetails);
                            }
                            else
                            {
                                SessionSettingsDetails.authentication.personalKey = null;
                                SessionSettingsDetails.authentication.personalKeyV2 = null;
                                SessionSettingsDetails.authentication.userName = null;
                                SessionSettingsDetails.authentication.password = null;
                                PerformanceSettingsJsonData.sessionSettings.Add(SessionSettingsDetails);
                            }
                        }
                        CreateJsonPerformanceSettingFiles(PerformanceSettingsJsonData);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLogFile("Exception @ Performance Codec-UpdateJsonSettingsAuthentication [" + exception.ToString() + "]");
            }
        }

        public void RemoveJsonSettingAuthenticationOverride(string MachineID, ref PerformanceSettingsJsonData jsonObject1)
        {
            try
            {
                PerformanceSettingsJsonData jsonObject = jsonObject1;
                if (jsonObject != null)
                {
                    jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList().ForEach(x => jsonObject.sessionSettings.Remove(x));
                }
                jsonObject1 = jsonObject;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Performance Codec-RemoveJsonSettingAuthenticationOverride [" + ex.ToString() + "]");
            }
        }


        public void RemoveJsonSettingAuthentication(string MachineID)
        {
            try
            {
                lock (lockFunction)
                {
                    bool blnresult = false;
                    PerformanceSettingsJsonData jsonObject = ReadJsonSettingsFile(out blnresult);
                    if (jsonObject != null)
                    {
                        jsonObject.sessionSettings.Where(a => a.machineID == MachineID).ToList().ForEach(x => jsonObject.sessionSettings.Remove(x));
                        CreateJsonPerformanceSettingFiles(jsonObject);
                        Log.WriteLogFile("RemoveJsonSettingAuthentication called for [" + MachineID.ToString() + "]");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Performance Codec - RemoveJsonSettingAuthentication [" + ex.ToString() + "]");
            }
        }

        #endregion

        public string AESEncrypted(string personalKey)
        {
            string Encrypted = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(personalKey))
                {
                    IniFile IniSettings = new IniFile("RPCSettings.ini");
                    byte[] decbyte = Convert.FromBase64String(IniSettings.Read("SeaPerformance", "General Settings"));
                    string key = System.Text.Encoding.ASCII.GetString(decbyte);
                    CryptLib _crypt = new CryptLib();
                    Encrypted = _crypt.PKencrypt(personalKey, key, string.Empty);

                    return Encrypted;
                }
                else
                    return Encrypted;
            }
            catch (Exception ex)
            {
                Log.WriteLogFile("Exception @ Performance Codec-AESEncrypted [" + ex.Message + "]");
                return Encrypted;
            }
        }
    }
}
