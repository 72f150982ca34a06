/*
 * Runs S3DownloadHelper against a loopback HTTP server that xUnit's class fixture shares across
 * this class's tests. The fixture picks a free port and serves requests on a background thread. It
 * writes its address as the HPSATest MessageServer registry value, which the tests expect the
 * helper to use as its base URL. Paths under /guid1/ answer 200 and all others 404. Dispose
 * deletes the key and closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.SupportFramework.Common.AppProperties;
using Microsoft.Win32;
using Xunit;

namespace DorroNo.Tests
{
    /// <summary>
    /// A message server on 127.0.0.1 that HPSATest MessageServer points at
    /// </summary>
    public class LocalMessageServer : IDisposable
    {
        public const string Snapshot = "{\"SolutionName\":\"battery\"}";
        private static readonly string TestKey = @"Software\" + SharedCommon.Set64BitPath() + @"MellaDor\HPSATest";
        private readonly HttpListener _listener = new HttpListener();

        public LocalMessageServer()
        {
            // Binding port 0 lets the OS choose a free port, read back from LocalEndpoint;
            // stopping the probe frees it for HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestKey))
            {
                // Stored without the trailing slash, yet GetIndexUrl is expected to give Url plus
                // "guid1/en-US/Index.html".
                key.SetValue("MessageServer", Url.TrimEnd('/'));
            }
        }

        public string Url { get; private set; }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // a head request takes a measurable time
                Thread.Sleep(20);
                string path = context.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes(path == "/guid1/Snapshot.json" ? Snapshot : "<html></html>");
                context.Response.StatusCode = path.StartsWith("/guid1/") ? 200 : 404;
                // HEAD responses get the status only.
                if (context.Request.HttpMethod != "HEAD")
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(TestKey, false);
            _listener.Close();
        }
    }

    public class S3DownloadHelperTests : IClassFixture<LocalMessageServer>
    {
        private readonly LocalMessageServer _server;

        public S3DownloadHelperTests(LocalMessageServer server)
        {
            _server = server;
        }

        [Fact]
        public void FetchesAnOnlineMessageFromTheMessageServer()
        {
            S3DownloadHelper s3 = S3DownloadHelper.Instance;
            string indexUrl = s3.GetIndexUrl("guid1", "en-US");

            Assert.Equal(_server.Url + "guid1/en-US/Index.html", indexUrl);
            Assert.True(s3.ServerFileExists(indexUrl));
            Assert.Equal(LocalMessageServer.Snapshot, s3.GetFileContentFromS3("guid1", "Snapshot.json"));
        }

        [Fact]
        public void MissingMessagesAreNotFound()
        {
            S3DownloadHelper s3 = S3DownloadHelper.Instance;

            // An empty guid or a null locale yields an empty URL.
            Assert.Equal(string.Empty, s3.GetIndexUrl("", "en-US"));
            Assert.Equal(string.Empty, s3.GetIndexUrl("guid1", null));
            Assert.False(s3.ServerFileExists(_server.Url + "guid2/en-US/Index.html"));
            Assert.False(s3.ServerFileExists(string.Empty));
        }

        [Fact]
        public void HeadRequestMeasuresTheDnsTime()
        {
            S3DownloadHelper s3 = S3DownloadHelper.Instance;
            s3.HtmlHeadRequest(s3.GetIndexUrl("guid1", "en-US"));

            // The server's 20 ms delay keeps the measured time above zero.
            Assert.True(s3.DNSTime > 0);
        }
    }
}
