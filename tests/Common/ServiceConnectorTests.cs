/*
 * Tests the internal API clients against a throwaway TCP server on the loopback address that
 * answers exactly one request with a fixed status and body. Each test starts its own server in a
 * using block and points ServiceConnector or BARegistryService at its Url. It then checks the
 * parsed result, the error text taken from the body, or the api key header the server recorded.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using zenririx.Common.ServiceData;
using zenririx.Common.ServiceData.BA.Routing;

namespace zenririx.Tests.Common
{
    /// <summary>
    /// The internal API clients (ServiceConnector, BARegistryService) against a local HTTP listener.
    /// </summary>
    public class ServiceConnectorTests
    {
        /// <summary>Answers one request with the given status and body; keeps the request's api key header.</summary>
        private sealed class OneShotServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the OS pick a free port, which is why Url is built from LocalEndpoint
            /// only after Start.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            public string Url { get; }
            public string ApiKeyHeader { get; private set; }

            public OneShotServer(int status, string body)
            {
                _listener.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
                // The accept runs on a background thread, so the constructor returns before any
                // request arrives and the thread can't keep the test process alive if none comes.
                // ApiKeyHeader is set before the response is written, so it is in place once the
                // client's await returns.
                new System.Threading.Thread(() =>
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        RawHttp.ReadRequest(client.GetStream(), out var headers);
                        ApiKeyHeader = headers.TryGetValue("SB-ApiKey", out var key) ? key : null;
                        RawHttp.WriteResponse(client.GetStream(), status, "application/json", body);
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => _listener.Stop();
        }

        [Fact]
        public async Task GetReadsTheResultAndSendsTheApiKey()
        {
            using (var server = new OneShotServer(200, "{\"Result\":{\"BaseUrl\":\"http://127.0.0.1:5000\",\"Status\":\"Active\"}}"))
            {
                var response = await ServiceConnector.GetAsync<BackgroundServiceRoute>(server.Url + "routes", "key-1");

                Assert.Null(response.Error);
                Assert.Equal("Active", response.Result.Status);
                Assert.Equal("key-1", server.ApiKeyHeader);
            }
        }

        /// <summary>
        /// A JSON body gives its Message as the error text; a body that isn't JSON falls back to
        /// the fixed text.
        /// </summary>
        [Theory]
        [InlineData("{\"Message\":\"Tenant unknown\"}", "Tenant unknown")]
        [InlineData("<html>proxy error</html>", "Service not available.")]
        public async Task FailedCallGivesAServiceErrorWithTheServersMessage(string body, string expected)
        {
            using (var server = new OneShotServer(500, body))
            {
                var response = await ServiceConnector.PostAsync<BackgroundServiceRoute>(server.Url + "routes", new { Id = 1 });

                Assert.Equal(expected, response.Error.ErrorMessage);
            }
        }

        [Fact]
        public async Task RegistryReadsANullRouteAndThrowsOnARefusedChange()
        {
            var tenant = Guid.NewGuid();
            using (var server = new OneShotServer(200, "null"))
            {
                // The literal body null is read as no route rather than as an error.
                Assert.Null(await BARegistryService.GetRouteAsync(server.Url, "key", tenant, "http://127.0.0.1/sites/a"));
            }
            using (var server = new OneShotServer(409, "{\"Message\":\"route exists\"}"))
            {
                // A non-success status makes UpsertRouteAsync throw a plain Exception whose
                // message holds both the status code and the server's Message.
                var ex = await Assert.ThrowsAsync<Exception>(() =>
                    BARegistryService.UpsertRouteAsync(server.Url, "key", tenant, "http://127.0.0.1/sites/a", false, "http://127.0.0.1:5000", "k", "Active"));
                Assert.Equal("BARegistryService upsert-route failed (409): route exists", ex.Message);
            }
        }
    }
}
