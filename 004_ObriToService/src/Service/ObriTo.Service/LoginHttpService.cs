/*
 * Sends the three stages of a username-and-password login to the same validateLogin endpoint: the
 * first attempt, verification of a two-factor passcode, and a request to resend that passcode.
 * Each method builds a fresh request object instead of forwarding the caller's. It passes the user
 * name and password through EncryptHelper.Encrypt and stamps the device name and machine ID from
 * SystemUtils. It then posts the object through the base class's PostAsync, with request and
 * response logging around the call. The three requests differ only in the extra fields copied
 * across, so only those fields tell them apart.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CalvaBex.Common;
using ObriTo.Model;

namespace ObriTo.Service
{
    public class LoginHttpService : BaseHttpService
    {
        public LoginHttpService() : base()
        {
        }

        public async Task<BaseResponse> LoginAsync(LoginInput request, CancellationToken cancellationToken)
        {
            // A new object is built so the caller's plain-text credentials stay untouched, and the
            // object passed to LogRequest and sent in the body holds the encrypted user name and
            // password.
            LoginInput requestObj = new LoginInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            String encrPassword = EncryptHelper.Encrypt(request.Password);
            requestObj.UserName = encrUserName;
            requestObj.Password = encrPassword;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            Uri url = new Uri(baseURL + "login/v3/validateLogin?");
            LogRequest(url, requestObj);

            // Awaited with the caller's token; LogResponse runs only if PostAsync returns rather
            // than throws.
            var response = await PostAsync<LoginInput>(url, requestObj, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> Verify2FAPasscodeAsync(Verify2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            Verify2FAPasscodeInput requestObj = new Verify2FAPasscodeInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            String encrPassword = EncryptHelper.Encrypt(request.Password);
            requestObj.UserName = encrUserName;
            requestObj.Password = encrPassword;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            // The credentials are encrypted again exactly as in LoginAsync, while the passcode
            // type and passcode are copied without encryption.
            requestObj.TwoFALoginType = request.TwoFALoginType;
            requestObj.Passcode = request.Passcode;
            Uri url = new Uri(baseURL + "login/v3/validateLogin?");
            LogRequest(url, requestObj);

            var response = await PostAsync<Verify2FAPasscodeInput>(url, requestObj, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> Resend2FAPasscodeAsync(Resend2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            Resend2FAPasscodeInput requestObj = new Resend2FAPasscodeInput();
            EncryptHelper EncryptHelper = new EncryptHelper();
            String encrUserName = EncryptHelper.Encrypt(request.UserName);
            String encrPassword = EncryptHelper.Encrypt(request.Password);
            requestObj.UserName = encrUserName;
            requestObj.Password = encrPassword;
            requestObj.DeviceName = SystemUtils.GetDeviceName();
            requestObj.ID = SystemUtils.GetViewerLoginMachineID();
            // ResendType is the only field added beyond those of the first login, and the URL
            // matches the other two calls.
            requestObj.ResendType = request.ResendType;
            Uri url = new Uri(baseURL + "login/v3/validateLogin?");
            LogRequest(url, requestObj);

            var response = await PostAsync<Resend2FAPasscodeInput>(url, requestObj, cancellationToken);
            LogResponse(url, response);
            return response;
        }
    }
}
