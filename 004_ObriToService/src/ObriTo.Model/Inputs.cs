using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo.Model
{
    // Request of the helpdesk web API: its plain values go in the query string (ToString), a JSON body where GetBody gives one.
    public class BaseInput
    {
        public virtual object GetBody()
        {
            return null;
        }

        public override string ToString()
        {
            var pairs = new List<string>();
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                if (property.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                {
                    continue;
                }
                object value = property.GetValue(this);
                if (value == null || !(value is string || value.GetType().IsPrimitive))
                {
                    continue;
                }
                JsonPropertyAttribute attribute = property.GetCustomAttribute<JsonPropertyAttribute>();
                string name = attribute != null ? attribute.PropertyName : property.Name;
                pairs.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
            }
            return string.Join("&", pairs);
        }
    }

    public class LoginInput : BaseInput
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }
    }

    public class Verify2FAPasscodeInput : LoginInput
    {
        [JsonProperty("twofa_login_type")]
        public string TwoFALoginType { get; set; }

        [JsonProperty("passcode")]
        public string Passcode { get; set; }
    }

    public class Resend2FAPasscodeInput : LoginInput
    {
        [JsonProperty("resend_type")]
        public string ResendType { get; set; }
    }

    public class SsoTokenInput : BaseInput
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }
    }

    public class SsoLoginInput : BaseInput
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonIgnore]
        public string SsoToken { get; set; }
    }

    public class SsoVerify2FAPasscodeInput : BaseInput
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("app_password")]
        public string AppPassword { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("twofa_login_type")]
        public string TwoFALoginType { get; set; }

        [JsonProperty("passcode")]
        public string Passcode { get; set; }
    }

    public class SsoResend2FAPasscodeInput : BaseInput
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("app_password")]
        public string AppPassword { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("resend_type")]
        public string ResendType { get; set; }
    }

    public class GetGroupInput : BaseInput
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("proxy_topic")]
        public string ProxyTopic { get; set; }
    }

    public class GetUserInput : BaseInput
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("proxy_topic")]
        public string ProxyTopic { get; set; }
    }

    public class LogStartTimeInput : BaseInput
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("machine_id")]
        public string MachineId { get; set; }

        [JsonProperty("host_name")]
        public string HostName { get; set; }

        [JsonProperty("viewer_name")]
        public string ViewerName { get; set; }

        [JsonProperty("start_time")]
        public string StartTime { get; set; }

        public override object GetBody()
        {
            return this;
        }
    }

    public class LogConnectionTypeInput : BaseInput
    {
        [JsonIgnore]
        public string SessionLogId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("connection_type")]
        public string ConnectionType { get; set; }
    }

    public class LogEndTimeInput : BaseInput
    {
        [JsonProperty("log_session_id")]
        public string LogSesionID { get; set; }

        [JsonProperty("end_time")]
        public string EndTime { get; set; }

        [JsonProperty("latency")]
        public string Latency { get; set; }

        public override object GetBody()
        {
            return this;
        }
    }

    public class LogEndTimeBrowserInput : BaseInput
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("log_session_id")]
        public string LogSesionID { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }

    public class HostDetails : BaseInput
    {
        [JsonIgnore]
        public string BrokerServer { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("machine_id")]
        public string MachineId { get; set; }

        [JsonProperty("host_name")]
        public string HostName { get; set; }
    }

    public class LogFileTransfer : BaseInput
    {
        [JsonProperty("session_id")]
        public string SessionId { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("proxy_topic")]
        public string ProxyTopic { get; set; }

        [JsonProperty("files")]
        public List<FileDetail> Files { get; set; }

        public override object GetBody()
        {
            return this;
        }
    }

    // One transferred file of a file-transfer log; its fields are passed on as the log names them.
    public class FileDetail
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();

        public static List<FileDetail> ToList(IEnumerable files)
        {
            var list = new List<FileDetail>();
            if (files != null)
            {
                foreach (object file in files)
                {
                    list.Add(JsonConvert.DeserializeObject<FileDetail>(JsonConvert.SerializeObject(file)));
                }
            }
            return list;
        }
    }
}
