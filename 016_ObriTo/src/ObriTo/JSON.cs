using System.Collections.Generic;

namespace ObriTo
{    
    /// <summary>
    /// Root of the settings JSON; Newtonsoft maps each key to the member of the same name.
    /// </summary>
    public class PerformanceSettingsJsonData
    {
        /// <summary>
        /// Newtonsoft serializes public fields as well as properties, so this field round-trips
        /// like the other members.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "registration")]
        public PerformanceRegistration registration;
        public bool isRegistrationValid { get; set; }
        public int inactivityTimeout { get; set; }
        public string recordingFilePath { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "sessionSettings")]
        public List<SessionSettings> sessionSettings { get; set; }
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
        /// <summary>
        /// The JSON key comes from this property's name, not from the lowercase type name.
        /// </summary>
        public authentication authentication { get; set; }
    }

    public class authentication
    {
        public bool remember { get; set; }
        public string personalKey { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
    }


}
