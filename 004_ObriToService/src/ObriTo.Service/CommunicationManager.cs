/*
 * Acts as the single shared entry point for API operations. The instance is created once in the
 * static constructor and reached through Instance, and it holds an access token stored through
 * SetAccessToken. Each operation creates a new service object for its area (login, SSO, groups,
 * logs or users) and awaits that object's method, so no HTTP state is kept between calls. Only the
 * group and user lookups read the stored token, copying it into requests that carry none.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ObriTo.Model;
namespace ObriTo.Service
{
    public class CommunicationManager
    {
        /// <summary>
        /// Set by the static constructor, which the runtime runs once before first use, so Instance
        /// returns this same object every time.
        /// </summary>
        private static readonly CommunicationManager communicationManager;
        /// <summary>
        /// Holds whatever SetAccessToken last stored; null until the first call.
        /// </summary>
        private string currentAccessToken;

        static CommunicationManager()
        {
            communicationManager = new CommunicationManager();
        }
        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private CommunicationManager()
        {
        }

        public static CommunicationManager Instance
        {
            get
            {
                return communicationManager;
            }
        }

        public string CurrentAccessToken
        {
            get { return currentAccessToken; }
        }

        /// <summary>
        /// Overwrites the stored token. Requests handled afterwards by GetGroupListAsync and
        /// GetUserTypeAsync pick up the new value.
        /// </summary>
        public void SetAccessToken(string token)
        {
            currentAccessToken = token;
        }
        
        /// <summary>
        /// Login, 2FA and SSO calls pass the request on unchanged; the stored token is not added to
        /// them.
        /// </summary>
        public async Task<BaseResponse> LoginAsync(LoginInput request, CancellationToken cancellationToken)
        {
            LoginHttpService loginHttpService = new LoginHttpService();
            return await loginHttpService.LoginAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> Verify2FAPasscodeAsync(Verify2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            LoginHttpService loginHttpService = new LoginHttpService();
            return await loginHttpService.Verify2FAPasscodeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> Resend2FAPasscodeAsync(Resend2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            LoginHttpService loginHttpService = new LoginHttpService();
            return await loginHttpService.Resend2FAPasscodeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> SsoGetTokenAsync(SsoTokenInput request, CancellationToken cancellationToken)
        {
            SsoHttpService ssoHttpService = new SsoHttpService();
            return await ssoHttpService.GetTokenAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> SsoLoginsync(SsoLoginInput request, CancellationToken cancellationToken)
        {
            SsoHttpService ssoHttpService = new SsoHttpService();
            return await ssoHttpService.SsoLoginAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> SsoVerify2FAPasscodeAsync(SsoVerify2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            SsoHttpService loginHttpService = new SsoHttpService();
            return await loginHttpService.SsoVerify2FAPasscodeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> SsoResend2FAPasscodeAsync(SsoResend2FAPasscodeInput request, CancellationToken cancellationToken)
        {
            SsoHttpService loginHttpService = new SsoHttpService();
            return await loginHttpService.SsoResend2FAPasscodeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> GetGroupListAsync(GetGroupInput request, CancellationToken cancellationToken)
        {
            GroupHttpService groupHttpService = new GroupHttpService();
            // The stored token fills request.Token only when the caller left it null or empty and
            // a token has been stored, so a token already on the request wins. The caller's
            // request object is changed in place.
            if (string.IsNullOrEmpty(request.Token)
                && !string.IsNullOrEmpty(CurrentAccessToken))
            {
                request.Token = CurrentAccessToken;
            }
            return await groupHttpService.GetAsync(request, cancellationToken);
        }

        /// <summary>
        /// Log updates are forwarded without adding the token; any token must already be on the
        /// request.
        /// </summary>
        public async Task<BaseResponse> UpdateStartTimeAsync(LogStartTimeInput request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();            
            return await logHttpService.UpdateStartTimeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> UpdateConnectionTypeAsync(LogConnectionTypeInput request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();
            return await logHttpService.UpdateConnectionTypeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> UpdateEndTimeAsync(LogEndTimeInput request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();
            return await logHttpService.UpdateEndTimeAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> UpdateEndTimeBrowserAsync(LogEndTimeBrowserInput request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();
            return await logHttpService.UpdateEndTimeBrowserAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> UpdateHostDetailsAsync(HostDetails request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();
            return await logHttpService.UpdateHostDetailsAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> UpdateFileTransferAsync (LogFileTransfer request, CancellationToken cancellationToken)
        {
            LogHttpService logHttpService = new LogHttpService();
            return await logHttpService.UpdateFileTransferAsync(request, cancellationToken);
        }

        public async Task<BaseResponse> GetUserTypeAsync(GetUserInput request, CancellationToken cancellationToken)
        {
            UserHttpService groupHttpService = new UserHttpService();
            // Same token rule as GetGroupListAsync: the stored token is copied only into a request
            // that has none, changing the caller's object.
            if (string.IsNullOrEmpty(request.Token)
                && !string.IsNullOrEmpty(CurrentAccessToken))
            {
                request.Token = CurrentAccessToken;
            }
            return await groupHttpService.GetAsync(request, cancellationToken);
        }
    }
}
