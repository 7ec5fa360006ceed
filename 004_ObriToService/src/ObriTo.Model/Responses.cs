using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriTo.Model
{
    // Answer of the helpdesk web API: {"status":"ok","code":200,"message":...} or
    // {"status":"error","code":401,"errorsCount":1,"errors":[{"description":"..."}]}.
    public class BaseResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        public virtual bool IsSuccess()
        {
            return !string.IsNullOrEmpty(Status) && (Status.ToLower() == "ok" || Status.ToLower() == "success");
        }

        public override string ToString()
        {
            return "Status: " + Status + ", Code: " + Code + " ";
        }
    }

    public enum ResponseType
    {
        Login,
        Login2FASecurityCode,
        Login2FAEmailCode,
        Login2FAGoogleCode,
        LoginTrustedDevice,
        LOGIN_NOW,
        LOGIN_2FA_EMAIL,
        LOGIN_2FA_PHONE,
        LOGIN_2FA_GOOGLE,
        TRUSTEDDEVICE_REQUEST
    }

    // "message" holds the JSON text of the answer; its "type" names the ResponseType.
    public class SuccessResponse : BaseResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        public ResponseType GetResponseType()
        {
            ResponseType type;
            JObject message = JObject.Parse(Message);
            return Enum.TryParse((string)message["type"], true, out type) ? type : ResponseType.Login;
        }

        public T GetResponse<T>()
        {
            return JsonConvert.DeserializeObject<T>(Message);
        }

        public List<T> GetResponseList<T>()
        {
            return JsonConvert.DeserializeObject<List<T>>(Message);
        }
    }

    public class SuccessJsonResponse : BaseResponse
    {
        [JsonProperty("message")]
        public JToken Message { get; set; }
    }

    public class ErrorResponse : BaseResponse
    {
        [JsonProperty("errorsCount")]
        public int ErrorsCount { get; set; }

        [JsonProperty("errors")]
        public List<ErrorDetail> Errors { get; set; }

        public override bool IsSuccess()
        {
            return false;
        }

        public string GetErrorDescription()
        {
            return Errors == null ? string.Empty : string.Join(", ", Errors.Select(e => e.Description));
        }
    }

    public class ErrorDetail
    {
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class LoginDirectResponse
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("proxy_topic")]
        public string ProxyTopic { get; set; }

        [JsonProperty("broker_server")]
        public string BrokerServer { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }

    public class Login2FAResponse
    {
        [JsonProperty("mask_email")]
        public string MaskEmail { get; set; }

        [JsonProperty("mask_phone")]
        public string MaskPhone { get; set; }
    }

    public class SsoDirectResponse
    {
        [JsonProperty("sso_token")]
        public string SsoToken { get; set; }
    }

    public class Sso2FAEnabledResponse : Login2FAResponse
    {
        [JsonProperty("app_password")]
        public string AppPassword { get; set; }
    }

    public class GroupResponse
    {
        [JsonProperty("team_id")]
        public string TeamId { get; set; }

        [JsonProperty("team_name")]
        public string TeamName { get; set; }
    }

    public class UserTypeResponse
    {
        // JSON text of {"topic","first_name","plan_desc","userType"}
        [JsonProperty("user_type_info")]
        public string UserTypeInfo { get; set; }

        [JsonProperty("computer_settings")]
        public ComputerSetting ComputerSettings { get; set; }
    }

    public class ComputerSetting
    {
        [JsonProperty("file_transfer")]
        public string FileTransfer { get; set; }

        [JsonProperty("hide_tray")]
        public string HideTray { get; set; }

        [JsonProperty("remote_print")]
        public string RemotePrint { get; set; }

        [JsonProperty("remote_reboot")]
        public string RemoteReboot { get; set; }

        [JsonProperty("sys_auth")]
        public string SysAuth { get; set; }

        [JsonProperty("session_recording")]
        public string SessionRecording { get; set; }
    }
}
