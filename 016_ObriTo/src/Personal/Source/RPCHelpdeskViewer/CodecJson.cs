using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;

namespace ObriTo
{
    using CryptLib = global::CryptLib.CryptLib;
    public class CodecJson
    {
        private static object _lockMoveObject = new object();
        private static CodecJson instance = null;

        public static string tempPath = App.dataPath.Substring(0, App.dataPath.LastIndexOf("\\"));

        public static string pathForCodec = tempPath.Substring(0, tempPath.LastIndexOf("\\"));

        public static string pathForCodecJson = pathForCodec + "\\CalvaBex Performance Host\\";

        public string Settings_Codecpath = pathForCodecJson + "settings.json";

        public string ProxySettings_Codecpath = pathForCodecJson + "proxySettings.json";
        #region CodecJson
        private CodecJson()
        {

        }

        public static CodecJson Instance
        {
            get
            {
                try
                {
                    if (instance == null)
                    {
                        lock (_lockMoveObject)
                        {
                            instance = new CodecJson();
                        }
                    }
                    return instance;
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ Instance [" + ex.ToString() + "]");
                    return instance;
                }
            }
        }

        public void JsonForCodecSettings()
        {
            try
            {
                if (System.IO.File.Exists(Settings_Codecpath))
                {
                    RPCSuiteLog.WriteLogFile("JsonForCodecSettings File Already Exits");
                    return;
                }
                else
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    if (!System.IO.Directory.Exists(pathForCodecJson))
                    {
                        System.IO.Directory.CreateDirectory(pathForCodecJson);
                        CreateJsonSettingFiles(settings_Codec);
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings Create New Dir/File");

                    }
                    else
                    {
                        CreateJsonSettingFiles(settings_Codec);
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings Create New File");
                    }

                    IniFile myIni = new IniFile("RPCSettings.ini");
                    string serviceStarted = myIni.Read("ServiceStarted", "General Settings").Trim();
                    if (serviceStarted == "1")
                    { UpdateConfigValues(); }
                    else
                    {
                        RPCSuiteLog.WriteLogFile("JsonForCodecSettings ServiceStarted is not 1");
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson - JsonForCodecSettings Retries");
            }
        }

        private void UpdateConfigValues()
        {
            try
            {
                #region Log
                string logStr = "Codec Login Details from Class: ";
                #endregion Log
                #region Login Details from RPCSettings.ini
                IniFile myIni = new IniFile("RPCSettings.ini");
                string loginUser = myIni.Read("Username", "DesktopIconClick");
                UpdateJsonSettingRegistrationUserName(loginUser);
                logStr = logStr + "UserName: " + loginUser;
                #endregion Login Details from RPCSettings.ini

                #region Codec Host Enable/Registration True
                UpdateJsonSettingConfiguredAsHost(true);
                UpdateJsonSettingIsRegistrationValid(true);
                RPCSuiteLog.WriteLogFile("Codec Host Enabled, Registration Valid from Class");
                #endregion  Codec Host Enable/Registration True

                #region Allow Windows Login
                string stAllowWinAuth = myIni.Read("AllowWinAuth", loginUser);
                if (stAllowWinAuth == "1")
                {
                    UpdateJsonSettingEnableWindowsAuthentication(true);
                    logStr = logStr + ", AWL: true";
                }
                else
                {
                    UpdateJsonSettingEnableWindowsAuthentication(false);
                    logStr = logStr + ", AWL: false";
                }
                #endregion Allow Windows Login

                #region Agent Machine ID
                string MacID = myIni.Read("ID", "General Settings").Trim();
                UpdateJsonSettingRegistrationMachineID(MacID);
                logStr = logStr + ", MACID: " + MacID;
                #endregion Agent Machine ID

                #region WebBroker Detail
                string WebBroker = myIni.Read("WB", "Broker").Trim();
                UpdateJsonSettingRegistrationBrokerServer(WebBroker);
                logStr = logStr + ",Broker: " + WebBroker;
                #endregion WebBroker Detail

                #region Token 
                string token = myIni.Read("HostAT", myIni.Read("Username", "DesktopIconClick"));
                UpdateJsonSettingRegistrationToken(token);
                logStr = logStr + ",HostToken: " + token;
                #endregion Token

                #region RemoveWallpaper
                string Wallpaper = myIni.Read("RemoveWallpaper", "General Settings");
                if (Wallpaper == "1")
                {
                    UpdateJsonSettingEnableHideWallPaper(true);
                    logStr = logStr + ", RemoveWallpaper: true";
                }
                else
                {
                    UpdateJsonSettingEnableHideWallPaper(false);
                    logStr = logStr + ", RemoveWallpaper: false";
                }
                #endregion RemoveWallpaper

                #region SecureAccess for Host
                string strEnterpriseUser = myIni.Read("EntepriseUser", "RPCEnterprise");
                string strAccessKey = RPCRegitryAPIs.AesHostKeyDecrypt(myIni.Read("Access Password", "RegSettings"));
                if (strEnterpriseUser == "0")
                {
                    UpdateJsonSettingPersonalKey(strAccessKey);
                    UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                    logStr = logStr + ",PKAuthentication: true";
                }
                else if (strEnterpriseUser == "1")
                {
                    string strIsDefaultKey = myIni.Read("IsDefaultkey", "RegSettings");
                    if (strIsDefaultKey == "0")
                    {
                        Instance.UpdateJsonSettingPersonalKey(strAccessKey);
                        Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(true);
                        logStr = logStr + ",PKAuthentication: true";
                    }
                    else
                    {
                        Instance.UpdateJsonSettingPersonalKey(string.Empty);
                        Instance.UpdateJsonSettingEnablePersonalKeyAuthentication(false);
                        logStr = logStr + ",PKAuthentication: false";
                    }
                }
                #endregion SecureAccess for Host
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - UpdateConfigValues [ " + e.Message + "]");
            }
        }

        public void JsonForCodecProxySettings()
        {
            try
            {
                if (System.IO.File.Exists(ProxySettings_Codecpath))
                {
                    RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings File Already Exits");
                    return;
                }
                else
                {
                    IniFile myIni = new IniFile("RPCSettings.ini");
                    string serviceStarted = myIni.Read("ServiceStarted", "General Settings").Trim();
                    if(serviceStarted != "1")
                    {
                        RPCSuiteLog.WriteLogFile("Codec : JsonForCodecProxySettings");
                        JObject proxySettings = new JObject();
                        if (!System.IO.Directory.Exists(pathForCodecJson))
                        {
                            System.IO.Directory.CreateDirectory(pathForCodecJson);
                            CreateJsonProxySettingFiles(proxySettings);

                            RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings Create New Dir/File");

                        }
                        else
                        {
                            CreateJsonProxySettingFiles(proxySettings);
                            RPCSuiteLog.WriteLogFile("JsonForCodecProxySettings Create New File");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - JsonForCodecProxySettings  retries");
            }
        }

        private static object lockMethodCreateJsonProxySettingFiles = new object();
        private void CreateJsonProxySettingFiles(JObject proxySettingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonProxySettingFiles)
                {
                    if (!System.IO.Directory.Exists(pathForCodecJson))
                    {
                        System.IO.Directory.CreateDirectory(pathForCodecJson);
                    }

                    using (StreamWriter sw = new StreamWriter(ProxySettings_Codecpath))
                    {
                        JsonSerializer jsonNote = new JsonSerializer();
                        jsonNote.Serialize(sw, proxySettingsJsonData);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - CreateJsonProxySettingFiles  retries");
            }
        }

        private static object lockMethodCreateJsonSettingFiles = new object();
        private void CreateJsonSettingFiles(SettingsJsonData settingsJsonData)
        {
            try
            {
                lock (lockMethodCreateJsonSettingFiles)
                {
                    if (!System.IO.Directory.Exists(pathForCodecJson))
                    {
                        System.IO.Directory.CreateDirectory(pathForCodecJson);
                    }

                    using (StreamWriter sw = new StreamWriter(Settings_Codecpath))
                    {
                        JsonSerializer jsonNote = new JsonSerializer();
                        jsonNote.Serialize(sw, settingsJsonData);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile("CodecJson Ex - CreateJsonSettingFiles retries");
            }
        }

        private static object lockMethodReadJsonProxySettingsFile = new object();
        private JObject ReadJsonProxySettingsFile(out bool b_Read)
        {
            int index = 0;
            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonProxySettingsFile)
                    {
                        JObject proxySettings_Codecjson = null;
                        if (System.IO.File.Exists(ProxySettings_Codecpath))
                        {
                            using (StreamReader sr = new StreamReader(ProxySettings_Codecpath))
                            {
                                proxySettings_Codecjson = JsonConvert.
                                           DeserializeObject<JObject>(sr.ReadToEnd());
                                sr.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("ReadJsonProxySettingsFile File Doesn't Exist to Read");
                        }
                        b_Read = true;
                        return proxySettings_Codecjson;
                    }
                }
                catch (System.Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("CodecJson - ReadJsonProxySettingsFile  Ex");
                    index++;
                    if (index < 5)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    else
                    {
                        b_Read = false;
                        break;
                    }
                }
            }
            return null;
        }

        private static object lockMethodReadJsonSettingsFile = new object();
        private SettingsJsonData ReadJsonSettingsFile(out bool b_Read)
        {
            int index = 0;
            while (true)
            {
                try
                {
                    lock (lockMethodReadJsonSettingsFile)
                    {
                        SettingsJsonData settings_Codecjson = null;
                        if (System.IO.File.Exists(Settings_Codecpath))
                        {
                            using (StreamReader sr = new StreamReader(Settings_Codecpath))
                            {
                                settings_Codecjson = JsonConvert.
                                           DeserializeObject<SettingsJsonData>(sr.ReadToEnd());
                                sr.Close();
                            }
                        }
                        else
                        {
                            RPCSuiteLog.WriteLogFile("ReadJsonSettingsFile File Doesn't Exits to Read");
                        }
                        b_Read = true;
                        return settings_Codecjson;
                    }
                }
                catch (System.Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("CodecJson - ReadJsonSettingsFile  Ex");
                    index++;
                    if (index < 5)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    else
                    {
                        b_Read = false;
                        break;
                    }
                }
            }
            return null;
        }

        public void UpdateJsonProxySettingNearestServers(JObject nearestServers)
        {
            try
            {
                RPCSuiteLog.WriteLogFile("Codec : UpdateJsonProxySettingNearestServers");
                bool b_Read = false;
                JObject proxySettings_Codecjson = ReadJsonProxySettingsFile(out b_Read);
                if (proxySettings_Codecjson != null)
                {
                    proxySettings_Codecjson = nearestServers;
                    CreateJsonProxySettingFiles(proxySettings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        JObject proxySettings = new JObject();
                        proxySettings = nearestServers;
                        CreateJsonProxySettingFiles(proxySettings);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonProxySettingNearestServers [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonProxySettingPreferredServer(string preferredServer)
        {
            RPCSuiteLog.WriteLogFile("Codec : UpdateJsonProxySettingPreferredServer");
            bool b_Read = false;
            JObject proxySettings_Codecjson = ReadJsonProxySettingsFile(out b_Read);
            if (proxySettings_Codecjson != null)
            {
                CreateJsonProxySettingFiles(proxySettings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    JObject proxySettings = new JObject();
                    CreateJsonProxySettingFiles(proxySettings);
                }
            }
        }

        public void UpdateJsonSettingEnableRecording(bool enableRecording)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.features.enableRecording = enableRecording;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.features.enableRecording = enableRecording;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingRequestPermission(bool requestPermission)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.accessControlSettings.requestPermission = requestPermission;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.accessControlSettings.requestPermission = requestPermission;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRequestPermission [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRequestExpiryMode(int requestExpiryMode)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.accessControlSettings.requestExpiryMode = requestExpiryMode;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.accessControlSettings.requestExpiryMode = requestExpiryMode;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingEnableHost(bool enableHost)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.enableHost = enableHost;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.enableHost = enableHost;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableHost [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableChat(bool enableChat)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.features.enableChat = enableChat;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.features.enableChat = enableChat;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingEnableUDP(bool enableUDP)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.features.enableUDP = enableUDP;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.features.enableUDP = enableUDP;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingEnableWhiteboard(bool enableWhiteboard)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.features.enableWhiteboard = enableWhiteboard;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.features.enableWhiteboard = enableWhiteboard;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingEnableTakeScreenshot(bool enableTakeScreenshot)
        {
            bool b_Read = false;
            SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
            if (settings_Codecjson != null)
            {
                settings_Codecjson.features.enableTakeScreenshot = enableTakeScreenshot;
                CreateJsonSettingFiles(settings_Codecjson);
            }
            else
            {
                if (b_Read)
                {
                    SettingsJsonData settings_Codec = new SettingsJsonData();
                    settings_Codec.registration = new Registration();
                    settings_Codec.features = new Features();
                    settings_Codec.accessControlSettings = new AccessControlSettings();
                    settings_Codec.features.enableTakeScreenshot = enableTakeScreenshot;
                    CreateJsonSettingFiles(settings_Codec);
                }
            }
        }

        public void UpdateJsonSettingRegistrationEmailAddress(string emailAddress)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.registration.emailAddress = emailAddress;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.registration.emailAddress = emailAddress;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationEmailAddress [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRegistrationBrokerServer(string brokerServer)
        {
            try
            {
                if (brokerServer != null)
                {
                    brokerServer = "wss://" + brokerServer;

                }
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.registration.brokerServer = brokerServer;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.registration.brokerServer = brokerServer;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationBrokerServer [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRegistrationUserName(string userName)
        {
            try
            {
                string tokenKey = "";
                IniFile myINI = new IniFile("RPCSettings.ini");
                string key = myINI?.Read("Username", "DesktopIconClick");
                tokenKey = myINI?.Read(key, "AT");
                
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    if (userName != null)
                    {
                        settings_Codecjson.registration.userName = tokenKey;  
                        settings_Codecjson.registration.emailAddress = userName;
                        CreateJsonSettingFiles(settings_Codecjson);
                    }
                    else
                    {
                        settings_Codecjson.registration.userName = userName;  
                        settings_Codecjson.registration.emailAddress = userName;
                        CreateJsonSettingFiles(settings_Codecjson);
                    }
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        if (userName != null)
                        {
                            settings_Codec.registration.userName = tokenKey;
                            settings_Codec.registration.emailAddress = userName;
                            CreateJsonSettingFiles(settings_Codec);
                        }
                        else
                        {
                            settings_Codec.registration.userName = userName;
                            settings_Codec.registration.emailAddress = userName;
                            CreateJsonSettingFiles(settings_Codec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ UpdateJsonSettingRegistrationUserName [" + ex.ToString() + "]");
            }
        }

        public void UpdateJsonSettingRegistrationMachineID(string machineID)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.registration.machineID = machineID;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.registration.machineID = machineID;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationMachineID [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingRegistrationToken(string token)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.registration.token = token;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.registration.token = token;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingRegistrationToken [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingIsRegistrationValid(bool isRegistrationValid)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.isRegistrationValid = isRegistrationValid;
                    settings_Codecjson.features.enableRecording = isRegistrationValid;
                    settings_Codecjson.features.enableChat = isRegistrationValid;
                    settings_Codecjson.features.enableUDP = isRegistrationValid;
                    settings_Codecjson.features.enableWhiteboard = isRegistrationValid;
                    settings_Codecjson.features.enableTakeScreenshot = isRegistrationValid;
                    settings_Codecjson.features.enableFileTransfer = isRegistrationValid;
                    settings_Codecjson.features.enableBHS = isRegistrationValid;
                    settings_Codecjson.features.enableBlockInput = isRegistrationValid;
                    settings_Codecjson.features.enableClipboard = isRegistrationValid;
                    settings_Codecjson.features.enableRestart = isRegistrationValid;
                    if (!isRegistrationValid)
                    {
                        settings_Codecjson.configuredAsHost = isRegistrationValid;
                        settings_Codecjson.enableHost = isRegistrationValid;
                    }
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.isRegistrationValid = isRegistrationValid;
                        settings_Codec.features.enableRecording = isRegistrationValid;
                        settings_Codec.features.enableChat = isRegistrationValid;
                        settings_Codec.features.enableUDP = isRegistrationValid;
                        settings_Codec.features.enableWhiteboard = isRegistrationValid;
                        settings_Codec.features.enableTakeScreenshot = isRegistrationValid;
                        settings_Codec.features.enableFileTransfer = isRegistrationValid;
                        settings_Codec.features.enableBHS = isRegistrationValid;
                        settings_Codec.features.enableBlockInput = isRegistrationValid;
                        settings_Codec.features.enableClipboard = isRegistrationValid;
                        settings_Codec.features.enableRestart = isRegistrationValid;
                        if (!isRegistrationValid)
                        {
                            settings_Codec.configuredAsHost = isRegistrationValid;
                            settings_Codec.enableHost = isRegistrationValid;
                        }
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingIsRegistrationValid [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingConfiguredAsHost(bool configuredAsHost)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.configuredAsHost = configuredAsHost;
                    settings_Codecjson.enableHost = configuredAsHost;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.configuredAsHost = configuredAsHost;
                        settings_Codec.enableHost = configuredAsHost;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingConfiguredAsHost [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableFileTransfer(bool enableFileTransfer)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableFileTransfer = enableFileTransfer;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableFileTransfer = enableFileTransfer;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableFileTransfer [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableBHS(bool enableBHS)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableBHS = enableBHS;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableBHS = enableBHS;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableBHS [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableBlockInput(bool enableBlockInput)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableBlockInput = enableBlockInput;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableBlockInput = enableBlockInput;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableBlockInput [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableHideWallPaper(bool enableHideWallPaper)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableHideWallPaper = enableHideWallPaper;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableHideWallPaper = enableHideWallPaper;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableHideWallPaper [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableClipboard(bool enableClipboard)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableClipboard = enableClipboard;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableClipboard = enableClipboard;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableClipboard [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableRestart(bool enableRestart)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.features.enableRestart = enableRestart;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.features.enableRestart = enableRestart;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableRestart [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnablePersonalKeyAuthentication(bool enablePersonalKeyAuthentication)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.accessControlSettings.enablePersonalKeyAuthentication = enablePersonalKeyAuthentication;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.accessControlSettings.enablePersonalKeyAuthentication = enablePersonalKeyAuthentication;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnablePersonalKeyAuthentication [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingEnableWindowsAuthentication(bool enableWindowsAuthentication)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    settings_Codecjson.accessControlSettings.enableWindowsAuthentication = enableWindowsAuthentication;
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.accessControlSettings.enableWindowsAuthentication = enableWindowsAuthentication;
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingEnableWindowsAuthentication [ " + ex.Message + "]");
            }
        }

        public void UpdateJsonSettingPersonalKey(string personalKey)
        {
            try
            {
                bool b_Read = false;
                SettingsJsonData settings_Codecjson = ReadJsonSettingsFile(out b_Read);
                if (settings_Codecjson != null)
                {
                    if (personalKey != string.Empty)
                    {
                        settings_Codecjson.accessControlSettings.personalKey = AESEncrypted(personalKey);
                    }
                    else
                    {
                        settings_Codecjson.accessControlSettings.personalKey = null;
                    }
                    CreateJsonSettingFiles(settings_Codecjson);
                }
                else
                {
                    if (b_Read)
                    {
                        SettingsJsonData settings_Codec = new SettingsJsonData();
                        settings_Codec.registration = new Registration();
                        settings_Codec.features = new Features();
                        settings_Codec.accessControlSettings = new AccessControlSettings();
                        settings_Codec.accessControlSettings.personalKey = AESEncrypted(personalKey);
                        CreateJsonSettingFiles(settings_Codec);
                    }
                }
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- UpdateJsonSettingPersonalKey [ " + ex.Message + "]");
            }
        }

        public string AESEncrypted(string personalKey)
        {
            string cryptkey = string.Empty;
            try
            {
                CryptLib cryptLib = new CryptLib();
                cryptkey = cryptLib.PKencrypt(personalKey, "<ENCRYPTION_KEY>", string.Empty);
                return cryptkey;
            }
            catch (System.Exception ex)
            {
                RPCSuiteLog.WriteLogFile(" CodecJson Ex- AESEncrypted [ " + ex.Message + "]");
            }
            return cryptkey;
        }
        #endregion codecjson
    }
}
