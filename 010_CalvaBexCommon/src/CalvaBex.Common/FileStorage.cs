/*
 * Stores host settings, proxy settings and per-machine connection settings as three JSON files in
 * a folder named by RpcAppDef.GetProductName() under the common application data folder, using
 * Newtonsoft JsonSerializer. Each file has a cached object that its load method replaces and its
 * save method writes back whole. The constructor loads the main and proxy settings; connection
 * settings are read only when they are requested or changed. Getters for main settings read the
 * cache, while the proxy and connection methods reload their file on every call, so they return
 * the file's current contents. Setters change one field on the cache, save the whole object and
 * return whether the write succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace CalvaBex.Common
{
    public class FileStorage : ISettingsStorage
    {
        /// <summary>
        /// Computed once when the type is first used. Nothing here creates the folder, so a save
        /// into a missing folder throws inside the try block and returns false.
        /// </summary>
        private static string settingsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName(), "settings.json");
        private static string proxySettingsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName(), "proxySettings.json");
        private static string connectionSettingsPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), RpcAppDef.GetProductName(), "connectionSettings.json");
        /// <summary>
        /// Initialised to defaults so getters have an object before any load runs. Each load swaps
        /// in a fresh default first and falls back to one again if deserialisation yields null.
        /// </summary>
        private Settings settings = new Settings();
        private ProxySettings proxySettings = new ProxySettings();
        private ConnectionSettings connectionSettings = new ConnectionSettings();

        public FileStorage()
        {
            LoadSettings();
            LoadProxySettings();
        }

        #region Generic/Wrapper

        public void LoadSettings()
        {
            // The Global\ prefix makes the named mutex visible across sessions, so only one
            // process at a time parses the main settings file. Created unowned, so the WaitOne
            // below is what takes ownership.
            using (Mutex gMutex = new Mutex(false, @"Global\RPCPerformanceHostSettingsLock"))
            {
                LogWriter.Info("Waiting for RPCPerformanceHostSettingsLock mutex");
                bool acquired = false;

                try
                {
                    // WaitOne with no timeout blocks until the mutex is free.
                    acquired = gMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // The previous owner exited without releasing. Ownership passes to this
                    // thread, so it counts as acquired and must still be released below.
                    acquired = true;
                }

                // If the mutex is not acquired, the method returns without reloading and the
                // previous cached settings stay in use.
                if (acquired == false)
                {
                    LogWriter.Info("Timed out acquiring the RPCPerformanceHostSettingsLock mutex");
                    return;
                }

                try
                {
                    ParseAndLoadSetting();
                }
                finally
                {
                    // Reached only after a successful acquire. ReleaseMutex runs in finally, so
                    // the lock is freed even if parsing throws.
                    gMutex.ReleaseMutex();
                }
            }
        }

        private void ParseAndLoadSetting()
        {
            try
            {
                // Resetting first means a missing or unreadable file leaves defaults in the cache
                // rather than stale values. For example, a FileNotFoundException is logged and
                // settings stays this fresh object.
                settings = new Settings();

                // FileShare.ReadWrite lets the file open while another handle has it open for
                // writing.
                using (var fs = new FileStream(settingsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    settings = (Settings)jsonSerializer.Deserialize(sr, typeof(Settings));
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error loading settings.json: " + ex.Message);
            }
            finally
            {
                // Deserialize can return null, for example when the file holds only the JSON
                // literal null. Because this runs in finally, it also covers the path through the
                // catch block.
                if (settings == null)
                {
                    LogWriter.Warning("Settings file reading set settings object to null");
                    settings = new Settings();
                }
            }
        }

        /// <summary>
        /// new StreamWriter(path) creates or truncates the file, and the whole cached object is
        /// written back; no mutex is taken here. True is returned only after the writers are
        /// disposed, so errors while flushing also end in the catch block and return false.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                JsonSerializer jsonSerializer = new JsonSerializer();

                using (StreamWriter sw = new StreamWriter(settingsPath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    jsonSerializer.Serialize(writer, settings);
                }

                return true;

            }
            catch (Exception ex)
            {
                LogWriter.Error("Error saving settings.json: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Follows the same reset, deserialise and null-fallback steps as ParseAndLoadSetting, but
        /// without the mutex. It uses File.OpenText, which does not open with FileShare.ReadWrite.
        /// </summary>
        private void LoadProxySettings()
        {
            try
            {
                proxySettings = new ProxySettings();

                using (var sr = File.OpenText(proxySettingsPath))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    proxySettings = (ProxySettings)jsonSerializer.Deserialize(sr, typeof(ProxySettings));
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error loading proxySettings.json: " + ex.Message);
            }
            finally
            {
                if (proxySettings == null)
                {
                    LogWriter.Warning("Settings file reading set settings object to null");
                    proxySettings = new ProxySettings();
                }
            }
         }

        /// <summary>
        /// Follows the same pattern for connectionSettings.json. A null result is replaced
        /// silently, without a warning.
        /// </summary>
        private void LoadConnectionSettings()
        {
            try
            {
                connectionSettings = new ConnectionSettings();

                using (var sr = File.OpenText(connectionSettingsPath))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    connectionSettings = (ConnectionSettings)jsonSerializer.Deserialize(sr, typeof(ConnectionSettings));
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error loading connectionSettings.json: " + ex.Message);
            }
            finally
            {
                if (connectionSettings == null)
                {
                    connectionSettings = new ConnectionSettings();
                }
            }
        }

        /// <summary>
        /// Overwrites proxySettings.json with the current cached proxySettings. Returns false after
        /// logging any exception.
        /// </summary>
        private bool SaveProxySettings()
        {
            try
            {
                JsonSerializer jsonSerializer = new JsonSerializer();

                using (StreamWriter sw = new StreamWriter(proxySettingsPath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    jsonSerializer.Serialize(writer, proxySettings);
                }

                return true;

            }
            catch (Exception ex)
            {
                LogWriter.Error("Error saving proxySettings.json: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Overwrites connectionSettings.json with the current cached connectionSettings. Returns
        /// false after logging any exception.
        /// </summary>
        private bool SaveConnectionSettings()
        {
            try
            {
                JsonSerializer jsonSerializer = new JsonSerializer();

                using (StreamWriter sw = new StreamWriter(connectionSettingsPath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    jsonSerializer.Serialize(writer, connectionSettings);
                }

                return true;

            }
            catch (Exception ex)
            {
                LogWriter.Error("Error saving connectionSettings.json: " + ex.Message);
            }

            return false;
        }
        #endregion

        #region Get Functions
        /// <summary>
        /// True only when a registration object is stored. When none is stored, data is null.
        /// </summary>
        public bool GetRegistrationDataHost(out RegistrationData data)
        {
            data = settings.Registration;
            return (data != null);
        }

        public int GetUDPSwitchingDelay()
        {
            return settings.UDPSwitchDelay;
        }

        public bool IsRegisteredAsHost()
        {
            return settings.ConfiguredAsHost;
        }

        public bool IsHostEnabled()
        {
            return settings.EnableHost;
        }

        /// <summary>
        /// Hands out the result of Features.Copy() instead of the cached instance. Returns null
        /// when Features is null.
        /// </summary>
        public RpcAppFeatures GetFeatures()
        {
            if(settings.Features != null)
            {
                return settings.Features.Copy();
            }
            return settings.Features;
        }
        
        public bool IsRegistrationValidHost()
        {
            return settings.IsRegistrationValid;
        }

        /// <summary>
        /// Reloads on every call, so a missing file yields the NearestServers of a default
        /// ProxySettings.
        /// </summary>
        public ProxyServers NearestServers()
        {
            LoadProxySettings();
            return proxySettings.NearestServers;
        }

        public string PrefferedRelayServer()
        {
            LoadProxySettings();
            return proxySettings.PreferedRelayServer;
        }
        
        #endregion

        #region Set Functions
        /// <summary>
        /// The cache keeps the new value even when SaveSettings fails and false is returned. The
        /// same holds for the other setters below.
        /// </summary>
        public bool RegisterHost(RegistrationData data)
        {
            settings.Registration = data;
            return SaveSettings();
        }

        public bool RegisterAsHost(bool register)
        {
            settings.ConfiguredAsHost = register;
            return SaveSettings();
        }

        public bool EnableHost(bool enable)
        {
            settings.EnableHost = enable;
            return SaveSettings();
        }

        /// <summary>
        /// Reloading first means only NearestServers changes; the other proxy fields are written
        /// back as they were read from the file.
        /// </summary>
        public bool SetNearestServers(ProxyServers nearestServers)
        {
            LoadProxySettings();
            proxySettings.NearestServers = nearestServers;
            return SaveProxySettings();
        }

        public bool SetUDPEnabled(bool enabled)
        {
            // Features must be non-null here; the setter has no try block, so a
            // NullReferenceException would reach the caller.
            settings.Features.EnableUDP = enabled;
            return SaveSettings();
        }

        public bool SetUDPSwitchingDelay(int delay)
        {
            settings.UDPSwitchDelay = delay;
            return SaveSettings();
        }
        public bool SetRegistrationValidHost(bool valid)
        {
            settings.IsRegistrationValid = valid;
            return SaveSettings();
        }
        public bool SetRemoveWallpaperEnabled(bool enabled = true)
        {
            settings.Features.EnableHideWallpaper = enabled;
            return SaveSettings();
        }

        public HostAccessControlSettings GetAccessControlSettings()
        {
            return settings.AccessControlSettings;
        }

        public bool SetPersonalKey(string personalKey)
        {
            // AccessControlSettings must be non-null; as in the setters above, an exception is not
            // caught here.
            settings.AccessControlSettings.PersonalKey = personalKey;
            return SaveSettings();
        }

        public bool EnableWindowsAuthentication(bool enabled)
        {
            settings.AccessControlSettings.EnableWindowsAuthentication = enabled;
            return SaveSettings();
        }
        #endregion


        /// <summary>
        /// Reloads the file and takes the first entry whose MachineId equals machineId, compared by
        /// string ==. Returns true only when a match exists and GetConnectionInfo returns non-null;
        /// any exception is logged and leaves data null.
        /// </summary>
        public bool GetConnectionSettings(string machineId,out ConnectionInfo data)
        {
            data = null;
            try
            {
                LoadConnectionSettings();
                if (connectionSettings != null && connectionSettings.ConnectionSetting != null)
                {
                   var setting= connectionSettings.ConnectionSetting.Find(x => x.MachineId == machineId);
                   if(setting!=null)
                        data = setting.GetConnectionInfo();
                }

            }
            catch (Exception ex)
            {
                LogWriter.Error("Error in getting connection settings json: " + ex.Message);

            }

            return data != null;
        }

        /// <summary>
        /// Performs an upsert keyed by MachineId. For example, with entries [A, B], setting B
        /// replaces index 1, while setting C appends and gives [A, B, C]. The save sits outside the
        /// try block, so it also runs after a logged exception and writes the list back as it was
        /// reloaded.
        /// </summary>
        public bool SetConnectionSettings(string machineId, ConnectionInfo connectionInfo)
        {
            try
            {
                LoadConnectionSettings();
                var setting = connectionInfo.GetConnectionSetting(machineId);
                if (connectionSettings.ConnectionSetting == null)
                {
                    connectionSettings.ConnectionSetting = new List<ConnectionSetting>();
                }
                int itemPos = connectionSettings.ConnectionSetting.FindIndex(x => x.MachineId == machineId);
                if (itemPos >= 0)
                {
                    connectionSettings.ConnectionSetting[itemPos] = setting;
                }
                else
                {
                    connectionSettings.ConnectionSetting.Add(setting);
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Error in setting connection settings json: " + ex.Message);
            }

            return SaveConnectionSettings();
        }

        public bool GetShowAccessDetailsFeature()
        {
            // Unlike the other getters, this one guards against nulls and returns false when
            // settings or Features is null.
            return settings != null && settings.Features!=null && settings.Features.ShowAccessDetails;
        }

        public HostHelpDeskSettings GetHostHelpDeskSettings()
        {
            return settings.HostHelpDeskSettings;
        }
        public HostHelpDeskSettings GetAttendedSettings()
        {
            return settings.AttendedSettings;
        }
    }
}
