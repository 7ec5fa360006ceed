using System;
using System.IO;
using System.Net;

namespace ObriTo
{
    /// <summary>GET request to the helpdesk web API with a time-out, used with "using".</summary>
    public class WEBAPI : IDisposable
    {
        private readonly int timeout;

        public WEBAPI(int timeoutMilliseconds)
        {
            timeout = timeoutMilliseconds;
        }

        /// <summary>GET apiURL + parameters; urlString gets the URL that was called.</summary>
        public bool ExecuteGetUrl(string apiURL, string parameters, ref string result, ref string urlString)
        {
            urlString = apiURL + parameters;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(urlString);
                request.Timeout = timeout;
                request.Method = "GET";
                request.UserAgent = "HelpDesk Windows";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("WEBAPI GET failed [" + ex.Message + "]");
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
