/*
 * Plain data classes that Json.NET maps to and from settings JSON, with access-control options
 * nested as their own object.
 */
using Newtonsoft.Json;

namespace ObriTo
{
    public class SettingsJsonData
    {
        /// <summary>
        /// This is a public field rather than a property, but Json.NET still maps it under the
        /// "registration" key.
        /// </summary>
        [JsonProperty(PropertyName = "registration")]
        public Registration registration;

        /// <summary>
        /// Without a JsonProperty attribute, Json.NET uses the member name itself as the JSON key.
        /// </summary>
        public bool isRegistrationValid
        {
            get; set;
        }

        public bool configuredAsHost
        {
            get; set;
        }

        public bool enableHost
        {
            get; set;
        }

        [JsonProperty(PropertyName = "features")]
        public Features features
        {
            get; set;
        }

        [JsonProperty(PropertyName = "accessControlSettings")]
        public AccessControlSettings accessControlSettings
        {
            get; set;
        }
    }

    public class AccessControlSettings
    {
        public bool enablePersonalKeyAuthentication
        {
            get; set;
        }
        public bool enableWindowsAuthentication
        {
            get; set;
        }
        public string personalKey
        {
            get; set;
        }

        public bool requestPermission
        {
            get; set;
        }

        /// <summary>
        /// Stored as a raw integer; nothing here checks its range.
        /// </summary>
        public int requestExpiryMode
        {
            get; set;
        }
    }
}
