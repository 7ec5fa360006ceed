/*
 * Fetches the computer group list. It builds the computer/groups address from baseURL, appends the
 * request as query text through the base GetAsync, and logs the request before the call and the
 * response after it.
 */
using ObriTo.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObriTo.Service
{
    public class GroupHttpService : BaseHttpService
    {
        public GroupHttpService()
        {
        }

        public async Task<BaseResponse> GetAsync(GetGroupInput request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "computer/groups?");
            LogRequest(url, request);
            var response = await GetAsync(url, request, cancellationToken);
            LogResponse(url, response);
            return response;
        }
    }
}
