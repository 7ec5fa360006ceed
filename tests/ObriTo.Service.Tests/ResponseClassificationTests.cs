using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObriTo.Model;
using ObriTo.Service;
using Xunit;

namespace ObriTo.Service.Tests
{
    // BaseHttpService sorts what the API answers; a listener inside the test answers with the given status and body.
    public class ResponseClassificationTests
    {
        private static async Task<BaseResponse> Groups(int status, string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var serve = listener.GetContextAsync().ContinueWith(t =>
                {
                    t.Result.Response.StatusCode = status;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    t.Result.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    t.Result.Response.Close();
                });
                Environment.SetEnvironmentVariable("HELPDESK_API_BASE_URL", "http://127.0.0.1:" + port + "/api/");
                var response = await CommunicationManager.Instance.GetGroupListAsync(new GetGroupInput { Token = "t" }, CancellationToken.None);
                await serve;
                return response;
            }
        }

        [Fact]
        public async Task AnswersAreSortedByStatusWordAndHttpCode()
        {
            var success = await Groups(200, "{\"status\":\"Success\",\"code\":200,\"message\":\"[]\"}");
            Assert.IsType<SuccessResponse>(success);
            Assert.True(success.IsSuccess());

            var refusedIn200 = await Groups(200, "{\"status\":\"failed\",\"code\":403,\"errorsCount\":1,\"errors\":[{\"description\":\"Plan expired\"}]}");
            Assert.Equal("Plan expired", Assert.IsType<ErrorResponse>(refusedIn200).GetErrorDescription());
            Assert.False(refusedIn200.IsSuccess());

            var okWordIn500 = await Groups(500, "{\"status\":\"ok\",\"code\":500}");
            Assert.IsType<ErrorResponse>(okWordIn500);
            Assert.False(okWordIn500.IsSuccess());

            var notJson = await Groups(200, "<html>gateway</html>");
            Assert.Equal(typeof(BaseResponse), notJson.GetType());
            Assert.False(notJson.IsSuccess());
        }
    }
}
