// Stand-in for System.Web.Http.SelfHost.HttpSelfHostServer (Web API self-host, not served on NuGet):
// listens with System.Net.HttpListener, hands each request to Web API's HttpServer and writes its response back.
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// Web API server listening on <see cref="HttpSelfHostConfiguration.BaseAddress"/>. Another listener in
    /// the same process may take a shorter prefix on the same port; the longest prefix gets the request.
    /// </summary>
    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpSelfHostConfiguration _configuration;
        private HttpListener _listener;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
            : base(configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Starts listening; an address already taken throws here (through the returned task).
        /// </summary>
        public Task OpenAsync()
        {
            try
            {
                if (_listener != null)
                    throw new InvalidOperationException("The server is already open.");

                var listener = new HttpListener();
                var prefix = _configuration.BaseAddress.AbsoluteUri;
                listener.Prefixes.Add(prefix);
                // Mono matches prefixes by case, where Windows does not: "/api/" is taken as well as "/API/".
                if (prefix.ToLowerInvariant() != prefix)
                    listener.Prefixes.Add(prefix.ToLowerInvariant());
                listener.Start();
                _listener = listener;

                Task.Run(() => AcceptRequestsAsync(listener));
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                var failed = new TaskCompletionSource<bool>();
                failed.SetException(ex);
                return failed.Task;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _listener != null)
            {
                _listener.Close();
                _listener = null;
            }

            base.Dispose(disposing);
        }

        private async Task AcceptRequestsAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                Task.Run(() => ProcessRequestAsync(context));
            }
        }

        private async Task ProcessRequestAsync(HttpListenerContext context)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;
            try
            {
                request = await CreateRequestAsync(context.Request).ConfigureAwait(false);
                response = request == null
                    ? new HttpResponseMessage(HttpStatusCode.RequestEntityTooLarge)
                    : await SendAsync(request, CancellationToken.None).ConfigureAwait(false);

                await WriteResponseAsync(response, context.Response).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The response may already be partly sent; then the connection is just closed.
                try
                {
                    context.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }

                request?.Dispose();
                response?.Dispose();
            }
        }

        /// <summary>
        /// Builds the Web API request, or returns null when the body is larger than MaxReceivedMessageSize.
        /// </summary>
        private async Task<HttpRequestMessage> CreateRequestAsync(HttpListenerRequest listenerRequest)
        {
            var maxSize = _configuration.MaxReceivedMessageSize;
            if (listenerRequest.ContentLength64 > maxSize)
                return null;

            // The whole body is buffered here before the request is built; the real self-host
            // streams it when its configuration's TransferMode asks for streaming.
            var body = new MemoryStream();
            if (listenerRequest.HasEntityBody)
            {
                var buffer = new byte[(int) Math.Min(_configuration.MaxBufferSize, 81920)];
                int read;
                while ((read = await listenerRequest.InputStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    if (body.Length + read > maxSize)
                        return null;

                    body.Write(buffer, 0, read);
                }
            }

            var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url)
            {
                Content = new ByteArrayContent(body.ToArray())
            };

            foreach (var name in listenerRequest.Headers.AllKeys)
            {
                var value = listenerRequest.Headers[name];
                if (!request.Headers.TryAddWithoutValidation(name, value))
                    request.Content.Headers.TryAddWithoutValidation(name, value);
            }

            // Read by callers through dynamic as ".Address", the way the WCF-based self-host provides it.
            var remote = listenerRequest.RemoteEndPoint;
            if (remote != null)
            {
                request.Properties[typeof(RemoteEndpointMessageProperty).FullName] =
                    new RemoteEndpointMessageProperty(remote.Address.ToString(), remote.Port);
            }

            request.SetRequestContext(new HttpRequestContext
            {
                Configuration = _configuration,
                IsLocal = listenerRequest.IsLocal,
                IncludeErrorDetail = IncludesErrorDetail(listenerRequest.IsLocal),
                VirtualPathRoot = _configuration.VirtualPathRoot,
                Url = new UrlHelper(request)
            });

            return request;
        }

        private bool IncludesErrorDetail(bool isLocal)
        {
            switch (_configuration.IncludeErrorDetailPolicy)
            {
                case IncludeErrorDetailPolicy.Always:
                    return true;
                case IncludeErrorDetailPolicy.Never:
                    return false;
                default:
                    return isLocal;
            }
        }

        private async Task WriteResponseAsync(HttpResponseMessage response, HttpListenerResponse listenerResponse)
        {
            var body = response.Content == null
                ? new byte[0]
                : await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            listenerResponse.StatusCode = (int) response.StatusCode;
            if (!string.IsNullOrEmpty(response.ReasonPhrase))
                listenerResponse.StatusDescription = response.ReasonPhrase;

            CopyHeaders(response.Headers, listenerResponse);
            if (response.Content != null)
                CopyHeaders(response.Content.Headers, listenerResponse);

            listenerResponse.ContentLength64 = body.Length;
            if (body.Length > 0)
                await listenerResponse.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }

        private static void CopyHeaders(HttpHeaders headers, HttpListenerResponse listenerResponse)
        {
            foreach (var header in headers)
            {
                var name = header.Key;
                // The listener writes these itself from the body it is given.
                if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(name, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    continue;

                if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    listenerResponse.ContentType = string.Join(", ", header.Value);
                    continue;
                }

                if (string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var value in header.Value)
                    {
                        if (string.Equals(value, "close", StringComparison.OrdinalIgnoreCase))
                            listenerResponse.KeepAlive = false;
                    }

                    continue;
                }

                // Each value is added on its own, so every Set-Cookie goes out as a separate header.
                foreach (var value in header.Value)
                    listenerResponse.Headers.Add(name, value);
            }
        }
    }
}
