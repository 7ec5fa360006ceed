/*
 * Sends requests to a help-desk REST API and turns each HTTP reply into a BaseResponse subtype for
 * derived service classes. A derived class builds a Uri from baseURL ending in '?'. The protected
 * Get and Post helpers append requestPayload.ToString() to that Uri, send it on a fresh HttpClient
 * and hand the reply to one of three parsers. The parsers choose SuccessResponse,
 * SuccessJsonResponse or ErrorResponse from the status code and the body's Status field. Caught
 * transport failures become a locally built 500 ErrorResponse, and caught parse failures are
 * logged and become an empty BaseResponse, so these helpers return objects rather than rethrowing.
 */
using Newtonsoft.Json;
using CalvaBex.Common;
using ObriTo.Model;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObriTo.Service
{
    public class BaseHttpService
    {
        /// <summary>
        /// Sent as the User-Agent header on every client that GetHttpService creates, after the
        /// default headers are cleared.
        /// </summary>
        protected const string USER_AGENT = "HelpDesk Windows";
        protected string baseURL;        
        /// <summary>
        /// Default timeout of one minute for each new client; the PostAsync overload that takes a
        /// timeOut replaces it on its own client only.
        /// </summary>
        protected TimeSpan requestTimeOut = new TimeSpan(0, 1, 0);

        /// <summary>
        /// SetBaseUrl is virtual and called here, so an override runs before the derived class's
        /// constructor body does.
        /// </summary>
        public BaseHttpService()
        {
            SetBaseUrl();
            setSecurityProtocol();
        }

        private void setSecurityProtocol()
        {
            try
            {
                // ServicePointManager.SecurityProtocol is process-wide, so each new service
                // instance sets the allowed protocols again for every connection in the process. A
                // failure is only logged, and construction continues.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                LogWriter.Error("Setting ServicePointManager SecurityProtocol: " + ex.ToString());
            }   
        }

        protected virtual void SetBaseUrl()
        {
            // The environment variable is used when set, otherwise the built-in default. Derived
            // classes append relative paths directly, so the value needs a trailing slash.
            baseURL = Environment.GetEnvironmentVariable("HELPDESK_API_BASE_URL") ?? "https://web1.helpdesk-host.example/helpdesk-api/api/";
        }

        public string GetBaseUrl()
        {
            return baseURL;
        }
        protected HttpClient GetHttpService()
        {
            // A new client is made for each call and none is shared, so a timeout change on one
            // client does not reach another.
            HttpClient httpClient = new HttpClient() { Timeout = requestTimeOut };
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Add("User-Agent", USER_AGENT);            
            return httpClient;
        }

        /// <summary>
        /// Sends a GET and parses the reply with ExecuteGetAsync, so a successful body becomes a
        /// SuccessResponse.
        /// </summary>
        protected virtual async Task<BaseResponse> GetAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken) where T : BaseInput
        {
            try
            {
                HttpClient httpClient = GetHttpService();
                // The payload's ToString supplies the query text after the '?' that callers end
                // their url with. A null url contributes an empty string, leaving only the payload
                // text.
                Uri getUrl = new Uri(url?.ToString() + requestPayload.ToString());
                // ResponseHeadersRead returns as soon as the headers arrive; the body is read
                // afterwards inside the Execute helper.
                var httpResponse = await httpClient.GetAsync(getUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                return await ExecuteGetAsync(httpResponse);
            }
            catch (Exception)
            {
                // Cancellation and timeouts surface as exceptions too, so a cancelled or timed-out
                // request returns the 500 error object instead of throwing.
                return GetInternalServiceError();
            }
        }

        /// <summary>
        /// Status is compared after ToLower, so "OK" and "Success" also count. A 2xx reply whose
        /// Status is missing or has another value falls through to the ErrorResponse parse, as does
        /// every non-2xx reply.
        /// </summary>
        private async Task<BaseResponse> ExecuteGetAsync(HttpResponseMessage httpResponse)
        {
            BaseResponse baseResponse = null;
            try
            {
                string contents = await httpResponse.Content.ReadAsStringAsync();
                if (httpResponse.IsSuccessStatusCode)
                {
                    // This first pass only reads the shared Status field, to decide which concrete
                    // type the same text is deserialised into.
                    var baseResponseObj = JsonConvert.DeserializeObject<BaseResponse>(contents);                   
                    if (baseResponseObj != null && !string.IsNullOrEmpty(baseResponseObj.Status))
                    {
                        if (baseResponseObj.Status.ToLower() == "ok"
                            || baseResponseObj.Status.ToLower() == "success")
                        {
                            return JsonConvert.DeserializeObject<SuccessResponse>(contents);
                        }
                    }
                }
                baseResponse = JsonConvert.DeserializeObject<ErrorResponse>(contents);
            }
            catch (Exception ex)
            {
                // A body that is not valid JSON lands here. The failure is logged with the request
                // address, and baseResponse stays null.
                if (httpResponse.RequestMessage != null && httpResponse.RequestMessage.RequestUri != null)
                {
                    LogWriter.Error("Exception in " + httpResponse.RequestMessage.RequestUri.AbsoluteUri + ex.ToString());
                }
            }
            // A null result, for example from an empty body, is replaced by an empty BaseResponse,
            // so this path never returns null.
            return baseResponse == null ? new BaseResponse() : baseResponse;
        }

        
        /// <summary>
        /// Works like GetAsync, except that a successful reply becomes a SuccessJsonResponse;
        /// callers pass it through ConvertJsonPayload to get a string Message.
        /// </summary>
        protected virtual async Task<BaseResponse> GetJsonAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken) where T : BaseInput
        {
            try
            {
                HttpClient httpClient = GetHttpService();
                Uri getUrl = new Uri(url?.ToString() + requestPayload.ToString());
                var httpResponse = await httpClient.GetAsync(getUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);               
                return await ExecuteGetJsonAsync(httpResponse);
            }
            catch (Exception)
            {
                return GetInternalServiceError();
            }
        }

        /// <summary>
        /// Mirrors ExecuteGetAsync; only the success type differs.
        /// </summary>
        private async Task<BaseResponse> ExecuteGetJsonAsync(HttpResponseMessage httpResponse)
        {
            BaseResponse baseResponse = null;
            try
            {
                string contents = await httpResponse.Content.ReadAsStringAsync();
                if (httpResponse.IsSuccessStatusCode)
                {
                    var baseResponseObj = JsonConvert.DeserializeObject<BaseResponse>(contents);
                    if (baseResponseObj != null && !string.IsNullOrEmpty(baseResponseObj.Status))
                    {
                        if (baseResponseObj.Status.ToLower() == "ok"
                            || baseResponseObj.Status.ToLower() == "success")
                        {
                            return JsonConvert.DeserializeObject<SuccessJsonResponse>(contents);
                        }
                    }
                }
                baseResponse = JsonConvert.DeserializeObject<ErrorResponse>(contents);
            }
            catch (Exception ex)
            {
                if (httpResponse.RequestMessage != null && httpResponse.RequestMessage.RequestUri != null)
                {
                    LogWriter.Error("Exception in " + httpResponse.RequestMessage.RequestUri.AbsoluteUri + ex.ToString());
                }
            }
            return baseResponse == null ? new BaseResponse() : baseResponse;
        }

        /// <summary>
        /// Any 2xx status counts as success whatever the body says. The body is read but ignored,
        /// and a new BaseResponse with Status "ok" is returned. Only non-2xx bodies are parsed, as
        /// ErrorResponse.
        /// </summary>
        private async Task<BaseResponse> ExecuteGetTextAsync(HttpResponseMessage httpResponse)
        {
            BaseResponse baseResponse = null;
            try
            {
                string contents = await httpResponse.Content.ReadAsStringAsync();
                if (httpResponse.IsSuccessStatusCode)
                {
                    return new BaseResponse() { Status = "ok" };                    
                }
                baseResponse = JsonConvert.DeserializeObject<ErrorResponse>(contents);
            }
            catch(Exception ex)
            {
                if (httpResponse.RequestMessage != null && httpResponse.RequestMessage.RequestUri != null)
                {                    
                    LogWriter.Error("Exception in " + httpResponse.RequestMessage.RequestUri.AbsoluteUri + ex.ToString());
                }
            }
            return baseResponse == null ? new BaseResponse() : baseResponse;
        }

        /// <summary>
        /// Posts with no request body. The payload only supplies the query text, and success is
        /// judged by the status code alone.
        /// </summary>
        protected virtual async Task<BaseResponse> PostTextAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken) where T : BaseInput
        {           
            HttpClient httpClient = GetHttpService();
            return await ExecutePostTextAsync(url, requestPayload, httpClient, cancellationToken);
        }

        /// <summary>
        /// The payload is used twice: its ToString as query text and its GetBody result as a JSON
        /// body. A successful reply is parsed as SuccessJsonResponse.
        /// </summary>
        protected virtual async Task<BaseResponse> PostJsonAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken) where T : BaseInput
        {         
            HttpClient httpClient = GetHttpService();
            return await ExecutePostJsonAsync(url, requestPayload, httpClient, cancellationToken);
        }

        /// <summary>
        /// Posts with no body and parses the reply the same way as GetAsync.
        /// </summary>
        protected virtual async Task<BaseResponse> PostAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken) where T : BaseInput
        {
            HttpClient httpClient = GetHttpService();
            return await ExecutePostAsync(url, requestPayload, httpClient, cancellationToken);
        }       

        protected virtual async Task<BaseResponse> PostAsync<T>(Uri url, T requestPayload, CancellationToken cancellationToken, TimeSpan timeOut) where T : BaseInput
        {
            HttpClient httpClient = GetHttpService();
            // The client is new, so the changed timeout affects this call only.
            httpClient.Timeout = timeOut;
            return await ExecutePostAsync(url, requestPayload, httpClient, cancellationToken);
        }

        /// <summary>
        /// Only a successful SuccessJsonResponse is rebuilt; anything else, including errors and
        /// SuccessResponse, is returned unchanged. For example, a Message holding { "id": 5 }
        /// becomes the string {"id":5}, and a null Message becomes an empty string.
        /// </summary>
        protected virtual BaseResponse ConvertJsonPayload(BaseResponse response)
        {
            if (response.IsSuccess())
            {
                SuccessJsonResponse successJsonResponse = response as SuccessJsonResponse;
                if (successJsonResponse != null)
                {
                    return new SuccessResponse()
                    {
                        Status = successJsonResponse.Status,
                        Code = successJsonResponse.Code,
                        Message = successJsonResponse.Message != null ? successJsonResponse.Message.ToString(Formatting.None) : string.Empty
                    };
                }
            }
            return response;
        }

        private async Task<BaseResponse> ExecutePostAsync<T>(Uri url, T requestPayload, HttpClient httpClient, CancellationToken cancellationToken) where T : BaseInput
        {            
            try
            {                
                Uri postUrl = new Uri(url?.ToString() + requestPayload.ToString());
                // Null content means the POST is sent with an empty body.
                var httpResponse = await httpClient.PostAsync(postUrl, null, cancellationToken);
                return await ExecuteGetAsync(httpResponse);
            }
            catch (Exception)
            {
                return GetInternalServiceError();
            }
        }

        private async Task<BaseResponse> ExecutePostJsonAsync<T>(Uri url, T requestPayload, HttpClient httpClient, CancellationToken cancellationToken) where T : BaseInput
        {            
            try
            {                
                Uri postUrl = new Uri(url?.ToString() + requestPayload.ToString());
                // GetContent may return null, in which case the POST is sent without a body.
                var httpResponse = await httpClient.PostAsync(postUrl, GetContent(requestPayload), cancellationToken);
                return await ExecuteGetJsonAsync(httpResponse);
            }
            catch (Exception)
            {
                return GetInternalServiceError();
            }
        }

        private async Task<BaseResponse> ExecutePostTextAsync<T>(Uri url, T requestPayload, HttpClient httpClient, CancellationToken cancellationToken) where T : BaseInput
        {          
            try
            {               
                Uri postUrl = new Uri(url?.ToString() + requestPayload.ToString());
                var httpResponse = await httpClient.PostAsync(postUrl, null, cancellationToken);
                return await ExecuteGetTextAsync(httpResponse);
            }
            catch
            {
                return GetInternalServiceError();
            }
        }

        /// <summary>
        /// Built fresh on each call. Its Code 500 is produced locally and is never parsed from a
        /// server reply.
        /// </summary>
        private BaseResponse GetInternalServiceError()
        {
            string content = "HTTP Response was invalid or could not be deserialised.";
            return new ErrorResponse() { Status = "Error", Code = 500, ErrorsCount = 1, Errors = new System.Collections.Generic.List<ErrorDetail>() { new ErrorDetail() { Description = content } } };
        }

        protected void LogRequest(Uri url, BaseInput request)
        {
            try
            {
                // Logs the full address as sent, url plus payload text. Exceptions such as a null
                // url are swallowed, so logging cannot fail the request.
                LogWriter.Info("Requesting: " + url.ToString() + request.ToString());
            }
            catch (Exception)
            {

            }
        }
        protected void LogResponse(Uri url, BaseResponse response)
        {
            try
            {
                if (response.IsSuccess())
                {
                    LogWriter.Info(url.AbsolutePath + " - Success");
                    // Regex.Unescape turns escape sequences in the message, such as \", back into
                    // plain characters for the log.
                    LogWriter.Info("Response: " + System.Text.RegularExpressions.Regex.Unescape((response as SuccessResponse)?.Message?.ToString()));                    
                }
                else
                {
                    // The ErrorResponse cast yields null for other types, so the error description
                    // is appended only when one exists; any exception while logging is swallowed.
                    LogWriter.Error(url.AbsolutePath + " - Failed, " + response.ToString() + (response as ErrorResponse)?.GetErrorDescription());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns null when GetBody returns null or serialisation throws, and callers then send no
        /// body. Otherwise the body is serialised with Json.NET as UTF-8 application/json.
        /// </summary>
        private StringContent GetContent<T>(T requestPayload) where T : BaseInput
        {
            StringContent content = null;
            try
            {
                var body = requestPayload.GetBody();
                if (body != null)
                {
                    content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
            }
            catch (Exception)
            {

            }
            return content;
        }
    }
}
