/*
 * Sends raw requests to the started program to check the consumer-key rule on an API route and the
 * way plain pages and unknown paths are served.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace Braremex.Tests
{
    [Collection("program")]
    public class HostTests
    {
        private readonly StartedProgram _program;

        public HostTests(StartedProgram program) => _program = program;

        [Fact]
        public void Api_AnswersTheVersionOnlyToAConsumerKey()
        {
            Assert.Equal("1.0.0.0", _program.Call(HttpMethod.Get, "API/Framework/GetCurrentVersion").ToObject<string>());
            // Send returns the response unread, so its status can be checked. A missing consumer
            // key and an unknown one are both expected to get 403, not 401.
            Assert.Equal(HttpStatusCode.Forbidden, _program.Send(HttpMethod.Get, "API/Framework/GetCurrentVersion", consumerKey: null).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, _program.Send(HttpMethod.Get, "API/Framework/GetCurrentVersion", consumerKey: "other").StatusCode);
        }

        [Fact]
        public void Pages_ServeTheIndexAndThe404Page()
        {
            // The root path is served as HTML whose body points at the plug-in module list. The
            // module link that page carries must itself answer 200.
            var index = _program.Send(HttpMethod.Get, "", consumerKey: null);
            Assert.Equal(HttpStatusCode.OK, index.StatusCode);
            Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
            Assert.Contains("API/PluginModules/GetAll", index.Content.ReadAsStringAsync().Result);
            Assert.Equal(HttpStatusCode.OK, _program.Send(HttpMethod.Get, "PluginModules/purchasing/", consumerKey: null).StatusCode); // the index's module link
            Assert.Contains("Authentication/Login", _program.Send(HttpMethod.Get, "Authentication", consumerKey: null).Content.ReadAsStringAsync().Result);

            // An unknown path still gets a body, the not-found page, along with the 404 status.
            var missing = _program.Send(HttpMethod.Get, "no/such/page.html", consumerKey: null);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("Page not found", missing.Content.ReadAsStringAsync().Result);
        }
    }
}
