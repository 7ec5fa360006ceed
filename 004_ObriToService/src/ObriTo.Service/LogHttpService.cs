/*
 * Reports session events to the API through the BaseHttpService posts. Start time, end time and
 * file-transfer updates send a JSON body and pass the reply through ConvertJsonPayload, so Message
 * ends up as text. Connection type, browser end time and host details post with no body and count
 * any 2xx status as success. Each method logs the request before the call and the response after
 * it.
 */
using ObriTo.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObriTo.Service
{
    public class LogHttpService : BaseHttpService
    {
        public LogHttpService()
        {
        }

        public async Task<BaseResponse> UpdateStartTimeAsync(LogStartTimeInput request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "logs/updateStartTime?");
            LogRequest(url, request);
            var baseResponseObj = await PostJsonAsync(url, request, cancellationToken);
            var response = ConvertJsonPayload(baseResponseObj);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> UpdateConnectionTypeAsync(LogConnectionTypeInput request, CancellationToken cancellationToken)
        {
            // The session log id goes into the path, and the request is still appended as query
            // text after the '?'.
            Uri url = new Uri(baseURL + "v1/log/connection/add/" + request.SessionLogId + "?"); //Update conmode
            LogRequest(url, request);
            var response = await PostTextAsync(url, request, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> UpdateEndTimeAsync(LogEndTimeInput request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "v1/logs/updateEndTime?");
            LogRequest(url, request);
            var baseResponseObj = await PostJsonAsync(url, request, cancellationToken);
            var response = ConvertJsonPayload(baseResponseObj);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> UpdateEndTimeBrowserAsync(LogEndTimeBrowserInput request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "access/log/message?");           
            LogRequest(url, request);
            var response = await PostTextAsync(url, request, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> UpdateHostDetailsAsync(HostDetails request, CancellationToken cancellationToken)
        {
            // This endpoint does not use baseURL. The host comes from request.BrokerServer, and
            // the scheme comes from an environment variable, defaulting to https.
            Uri url = new Uri((Environment.GetEnvironmentVariable("HELPDESK_BROKER_SCHEME") ?? "https") + "://" + request.BrokerServer + "/proxy/update_host_details?");
            LogRequest(url, request);
            var response = await PostTextAsync(url, request, cancellationToken);
            LogResponse(url, response);
            return response;
        }

        public async Task<BaseResponse> UpdateFileTransferAsync(LogFileTransfer request, CancellationToken cancellationToken)
        {
            Uri url = new Uri(baseURL + "v1/filetransfer/logs?");
            LogRequest(url, request);
            var baseResponseObj = await PostJsonAsync(url, request, cancellationToken);
            var response = ConvertJsonPayload(baseResponseObj);
            LogResponse(url, response);
            return response;
        }
    }
}
