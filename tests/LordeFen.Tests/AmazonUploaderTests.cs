using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using LordeFen;
using Xunit;

namespace LordeFen.Tests
{
    public class AmazonUploaderTests
    {
        // A tiny S3 stand-in on 127.0.0.1: stores each PUT body under its path and answers 200 with an ETag.
        sealed class S3StandIn : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly Dictionary<string, byte[]> Stored = new Dictionary<string, byte[]>();
            public readonly string Url;

            public S3StandIn()
            {
                int port = 18000 + new Random().Next(1000);
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    using (var body = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(body);
                        byte[] data = body.ToArray();
                        if ((context.Request.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING-"))
                            data = DecodeAwsChunked(data);
                        lock (Stored) Stored[context.Request.Url.AbsolutePath] = data;
                    }
                    context.Response.AddHeader("ETag", "\"0123456789abcdef0123456789abcdef\"");
                    context.Response.StatusCode = 200;
                    context.Response.Close();
                }
            }

            // aws-chunked body: "<hex size>;chunk-signature=...\r\n<data>\r\n" ... until a chunk of size 0.
            static byte[] DecodeAwsChunked(byte[] raw)
            {
                var result = new MemoryStream();
                int position = 0;
                while (position < raw.Length)
                {
                    int lineEnd = Array.IndexOf(raw, (byte)'\n', position);
                    string header = System.Text.Encoding.ASCII.GetString(raw, position, lineEnd - position).Trim();
                    int size = Convert.ToInt32(header.Split(';')[0], 16);
                    if (size == 0)
                        break;
                    result.Write(raw, lineEnd + 1, size);
                    position = lineEnd + 1 + size + 2;
                }
                return result.ToArray();
            }

            public void Dispose() { listener.Stop(); }
        }

        [Fact]
        public void UploadsTheFileUnderSubDirectoryAndName()
        {
            using (var s3 = new S3StandIn())
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", s3.Url);
                Environment.SetEnvironmentVariable("AWS_REQUEST_CHECKSUM_CALCULATION", "WHEN_REQUIRED");
                string file = Path.GetTempFileName();
                File.WriteAllText(file, "screenshot bytes");

                bool sent = new AmazonUploader("AKIDEXAMPLE", "secret", "us-east-1").sendFileToS3(file, "shot.png", "bucket", "shots");

                Assert.True(sent);
                Assert.Equal("screenshot bytes", System.Text.Encoding.UTF8.GetString(s3.Stored["/bucket/shots/shot.png"]));
            }
        }

        // The region is matched without regard to case: "US-East-1" names the same endpoint as "us-east-1".
        [Fact]
        public void UpperCaseRegionStillUploads()
        {
            using (var s3 = new S3StandIn())
            {
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", s3.Url);
                string file = Path.GetTempFileName();
                File.WriteAllText(file, "x");

                Assert.True(new AmazonUploader("AKIDEXAMPLE", "secret", "US-East-1").sendFileToS3(file, "a.png", "bucket", "d"));
                Assert.False(new AmazonUploader("AKIDEXAMPLE", "secret", "no-such-region").sendFileToS3(file, "b.png", "bucket", "d"));
            }
        }
    }
}
