/*
 * Looks up the user type with a GET on v1/userType. The reply is parsed as SuccessJsonResponse and
 * then passed through ConvertJsonPayload, so a successful result carries its Message as compact
 * JSON text; the request and response are logged around the call.
 */
using ObriTo.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObriTo.Service
{
    public class UserHttpService : BaseHttpService
    {
        public UserHttpService()
        {
        }
        
        public async Task<BaseResponse> GetAsync(GetUserInput request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "v1/userType?");
            LogRequest(url, request);
            var baseResponseObj = await GetJsonAsync(url, request, cancellationToken);
            var response = ConvertJsonPayload(baseResponseObj);
            LogResponse(url, response);
            return response;
        }
    }
}
