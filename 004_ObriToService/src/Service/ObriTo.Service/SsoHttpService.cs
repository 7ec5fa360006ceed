/*
 * Handles single sign-on. GetTokenAsync sends an encrypted email as a GET to sso/token and
 * converts the JSON payload before returning it. SsoLoginAsync posts to a URL built around a token
 * the caller already holds. The two 2FA methods post to login/v1/twofa to verify or resend a
 * passcode. Each method copies the needed fields into a new request object, encrypts the email or
 * user name with EncryptHelper, adds the device name and machine ID from SystemUtils, and logs the
 * request before the call and the response after it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalvaBex.Common;
using ObriTo.Model;

namespace ObriTo.Service
{
    public class SsoHttpService : BaseHttpService
    {
        public SsoHttpService() : base()
        {
        }

        public async Task<BaseResponse> GetTokenAsync(SsoTokenInput request, CancellationToken cancellationToken)
        {
            SsoTokenInput requestObj = new SsoTokenInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrEmail = EncryptHelper.Encrypt(request.Email);
            requestObj.Email = encrEmail;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            Uri url = new Uri(baseURL + "sso/token?");
            LogRequest(url, requestObj);
            // Unlike the POST methods, this one uses GetJsonAsync.
            var response = await GetJsonAsync<SsoTokenInput>(url, requestObj, cancellationToken);
            // The reply goes through ConvertJsonPayload, and the converted object rather than the
            // raw response is what gets logged and returned.
            var responseObj = ConvertJsonPayload(response);
            LogResponse(url, responseObj);
            return responseObj;
        }

        public async Task<BaseResponse> SsoLoginAsync(SsoLoginInput request, System.Threading.CancellationToken cancellationToken)
        {
            SsoLoginInput requestObj = new SsoLoginInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            requestObj.UserName = encrUserName;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            // The base comes from the HELPDESK_SSO_BASE_URL environment variable when it is set
            // and from the built-in default otherwise, so baseURL is not used here. The token
            // becomes a path segment, so a token abc gives .../sso/token/abc? after the base.
            Uri url = new Uri((Environment.GetEnvironmentVariable("HELPDESK_SSO_BASE_URL") ?? "https://sso.service-host.example/rpcnew/api/") + "sso/token/" + request.SsoToken + "?");
            LogRequest(url, requestObj);

            // Five minutes, passed as the extra PostAsync argument; the other calls in this class
            // rely on PostAsync's default.
            var timeSpan = new TimeSpan(0, 5, 0);
            var response = await PostAsync<SsoLoginInput>(url, requestObj, cancellationToken, timeSpan);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> SsoVerify2FAPasscodeAsync(SsoVerify2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            SsoVerify2FAPasscodeInput requestObj = new SsoVerify2FAPasscodeInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            requestObj.UserName = encrUserName;
            // AppPassword is copied as received rather than passed through Encrypt, unlike the
            // user name.
            requestObj.AppPassword = request.AppPassword;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            requestObj.TwoFALoginType = request.TwoFALoginType;
            requestObj.Passcode = request.Passcode;
            Uri url = new Uri(baseURL + "login/v1/twofa?");
            LogRequest(url, requestObj);

            var response = await PostAsync<SsoVerify2FAPasscodeInput>(url, requestObj, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> SsoResend2FAPasscodeAsync(SsoResend2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            SsoResend2FAPasscodeInput requestObj = new SsoResend2FAPasscodeInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            requestObj.UserName = encrUserName;
            requestObj.AppPassword = request.AppPassword;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            // This shares the twofa URL with verification, with ResendType in place of the
            // passcode fields.
            requestObj.ResendType = request.ResendType;
            Uri url = new Uri(baseURL + "login/v1/twofa?");
            LogRequest(url, requestObj);

            var response = await PostAsync<SsoResend2FAPasscodeInput>(url, requestObj, cancellationToken);
            LogResponse(url, response);
            return response;
        }
    }
}
