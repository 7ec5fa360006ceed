/*
 * Plain data classes that Newtonsoft.Json maps to and from the settings file; the codec reads the
 * whole file into PerformanceSettingsJsonData, edits it and writes it all back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ViewerHostKeyPopup
{
    public class PerformanceSettingsJsonData
    {
        [JsonPropertyAttribute(PropertyName = "registration")]
        public PerformanceRegistration registration;

        public bool isRegistrationValid { get; set; }

        public int inactivityTimeout { get; set; }

        public string recordingFilePath { get; set; }

        [JsonPropertyAttribute(PropertyName = "sessionSettings")]
        public List<SessionSettings> sessionSettings { get; set; }

        [JsonPropertyAttribute(PropertyName = "userTypeInfo")]
        public userTypeInfo userTypeInfo { get; set; }

        [JsonPropertyAttribute(PropertyName = "userComputerSettings")]
        public userComputerSettings userComputerSettings { get; set; }

        [JsonPropertyAttribute(PropertyName = "preferenceSettings")]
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

    public class SessionSettings
    {
        public string machineID { get; set; }
        public authentication authentication { get; set; }
    }
    public class authentication
    {
        /// <summary>
        /// When false, the codec nulls all four credential strings before saving; when true, it
        /// stores them encrypted, with personalKey written in both the AES form and the V2 form.
        /// </summary>
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string personalKeyV2 { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }


    public class userTypeInfo
    {
        /// <summary>
        /// These initializers keep the values empty, not null, when the JSON omits them.
        /// </summary>
        public string topic { get; set; } = string.Empty;
        public string first_name { get; set; } = string.Empty;
        public string plan_desc { get; set; } = string.Empty;

        public string userType { get; set; } = string.Empty;
    }

    public class userComputerSettings
    {
        /// <summary>
        /// Unlike the members below, these have no initializer and stay null when absent.
        /// </summary>
        public string enable_concurrent_remote_sessions { get; set; }

        public string session_recording { get; set; }

        public string video_chat_presession { get; set; }

        public string remote_sound { get; set; }

        public string in_session_indicator { get; set; }

        public string file_transfer { get; set; } = string.Empty;

        public string remote_print { get; set; } = string.Empty;

        public string remote_reboot { get; set; } = string.Empty;

        public string sys_auth { get; set; } = string.Empty;
    }

    public class preferenceSettings
    {
        public bool enable_recording { get; set; }
        public string recording_size_limit { get; set; } = string.Empty;
    }
}
