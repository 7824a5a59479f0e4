using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Comms;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;
using Xunit;

namespace RestEndpoint.Tests
{
    /// <summary>
    /// Tests an HTTP endpoint built over HttpListener on a free loopback port under the api prefix.
    /// Handlers attached to the endpoint's Get and Post events read the request and set the
    /// response code, body and MIME type, which the HttpClient then sees. StartPlain builds an
    /// endpoint without HTTPS or authentication. The last test builds one by hand with an
    /// authenticator that refuses wrong Basic credentials. Dispose closes whichever endpoint a test
    /// started, along with the client.
    /// </summary>
    public class EndpointTests : IDisposable
    {
        private readonly int _port = FreePort();
        private readonly HttpClient _client = new HttpClient();
        private IEndpoint _endpoint;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private string Url(string rest) => $"http://127.0.0.1:{_port}/api{rest}";

        private IEndpoint StartPlain()
        {
            _endpoint = EndpointFactory.CreateHttpListenerEndpoint(
                new HttpListenerConfig(new[] { "api" }, _port, isHttps: false, requireAuth: false));
            _endpoint.Start();
            return _endpoint;
        }

        public void Dispose()
        {
            _endpoint?.Dispose();
            _client.Dispose();
        }

        [Fact]
        public void GetWithQueryReachesHandlerAndAnswerReachesClient()
        {
            string seen = null;
            StartPlain().Get += (s, e) =>
            {
                // The handler sees the path including the api prefix, and can read the query value
                // by its name.
                seen = e.EndPoint + " " + e.RequestParameters["a"];
                e.ResponseCode = HttpStatusCode.Accepted;
                e.ResponseData = "{\"x\":1}";
                e.ResponseDataMimeType = "application/json";
            };

            var response = _client.GetAsync(Url("/items?a=1")).Result;

            // The handler has run by the time the response arrives, so seen is already set.
            Assert.Equal("/api/items 1", seen);
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"x\":1}", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void PostWithBodyReachesHandler()
        {
            string body = null;
            StartPlain().Post += (s, e) => { body = e.Body; e.ResponseData = "done"; };

            var response = _client.PostAsync(Url(""), new StringContent("payload", Encoding.UTF8)).Result;

            Assert.Equal("payload", body);
            Assert.Equal("done", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void EmptyPostIsBadRequestAndPutIsNotAllowed()
        {
            var posted = false;
            StartPlain().Post += (s, e) => posted = true;

            // A zero-length POST body is refused with 400 before the Post handler runs, and PUT
            // gets 405, so posted stays false.
            var empty = _client.PostAsync(Url(""), new ByteArrayContent(new byte[0])).Result;
            var put = _client.PutAsync(Url(""), new StringContent("x")).Result;

            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, put.StatusCode);
            Assert.False(posted);
        }

        private class FixedUserAuthenticator : IEndpointUserAuthenticator
        {
            public bool IsAuthorized(string path, string authorizationHeader)
            {
                // Decodes the Basic header into a user name and password. Only bob with secret is
                // authorized.
                var credentials = AuthenticationHelper.ParseBasicAuthHeader(authorizationHeader);
                return credentials.UserName == "bob" && credentials.Password == "secret";
            }
        }

        [Fact]
        public void RefusedCredentialsGetUnauthorizedAndRaiseAuthFailure()
        {
            var listener = HttpListenerHelper.CreateListener(_port, new[] { "/api" }, false, true);
            _endpoint = new HttpEndpoint(new HttpRequestListenerReader(listener), true)
            {
                UserAuthenticator = new FixedUserAuthenticator()
            };
            string failedUser = null;
            // AuthFailure reports the user name taken from the refused header.
            _endpoint.AuthFailure += (s, e) => failedUser = e.UserName;
            _endpoint.Start();

            HttpStatusCode Send(string credentials)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, Url(""));
                // The header value is the Base64 of user:password in UTF-8, as Basic
                // authentication expects.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
                return _client.SendAsync(request).Result.StatusCode;
            }

            // A wrong password gives 401 and names bob in AuthFailure. The right password gives
            // 200 even though no Get handler is attached.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("bob:wrong"));
            Assert.Equal("bob", failedUser);
            Assert.Equal(HttpStatusCode.OK, Send("bob:secret"));
        }
    }
}
