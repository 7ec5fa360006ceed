/*
 * Access control options for the host, mapped to camelCase JSON names. The constructor sets
 * defaults: personal key authentication on, Windows authentication off, both keys empty,
 * permission requests off and expiry mode 1. Newtonsoft runs the parameterless constructor before
 * filling properties, so options missing from the JSON keep these defaults.
 */
using Newtonsoft.Json;
using System;

namespace CalvaBex.Common
{
    public class HostAccessControlSettings
    {
        [JsonProperty("enablePersonalKeyAuthentication")]
        public bool EnablePersonalKeyAuthentication { get; set; }

        [JsonProperty("enableWindowsAuthentication")]
        public bool EnableWindowsAuthentication { get; set; }

        [JsonProperty("personalKey")]
        public string PersonalKey { get; set; }

        [JsonProperty("personalKeyV2")]
        public string PersonalKeyV2 { get; set; }

        [JsonProperty("requestPermission")]
        public bool RequestPermission { get; set; }
        
        [JsonProperty("requestExpiryMode")]
        public int RequestExpiryMode { get; set; }

        public HostAccessControlSettings()
        {
            PersonalKey = string.Empty;
            PersonalKeyV2 = string.Empty;
            EnablePersonalKeyAuthentication = true;
            EnableWindowsAuthentication = false;
            RequestPermission = false;
            RequestExpiryMode = 1;          
        }

        /// <summary>
        /// Renders every option on one comma-separated line, with booleans in lower case.
        /// </summary>
        public override string ToString()
        {
            return "Personal Key Authentication: " + EnablePersonalKeyAuthentication.ToString().ToLower() + ", " +
                "Windows Authentication: " + EnableWindowsAuthentication.ToString().ToLower() + ", " +
                "Personal Key: " + PersonalKey + ", "+
                "Personal KeyV2: " + PersonalKeyV2 + ", " +
                "Request Permission: " + RequestPermission.ToString().ToLower() + ", " +
                "Request Expiry Mode: " + RequestExpiryMode.ToString();
        }

    }
}
