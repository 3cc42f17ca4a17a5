// Stand-in for Nancy.Hosting.Self.NancyHost (Nancy is not served on NuGet): serves requests with
// System.Net.HttpListener. The bootstrapper's static content conventions are tried in order and the first
// response wins; a request none answers gets 404. The IStatusCodeHandler implementations in the loaded
// assemblies then may rewrite the response.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Nancy.ErrorHandling;

namespace Nancy.Hosting.Self
{
    /// <summary>
    /// Serves HTTP through HttpListener. Each request gets a Url split at the longest matching base
    /// path, and the bootstrapper's static content conventions are tried in order. A 404 goes out
    /// when no convention answers, and the first status code handler that accepts the status may
    /// rewrite the response. Unlike Nancy, no modules or routes are run, so only static content
    /// conventions can answer a request.
    /// </summary>
    public class NancyHost : IDisposable
    {
        private readonly DefaultNancyBootstrapper _bootstrapper;
        private readonly Uri[] _baseUris;
        private List<IStatusCodeHandler> _statusCodeHandlers;
        private HttpListener _listener;

        /// <summary>
        /// The configuration is ignored here, unlike Nancy, which reads settings such as URL
        /// reservations from it.
        /// </summary>
        public NancyHost(DefaultNancyBootstrapper bootstrapper, HostConfiguration configuration, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
            if (baseUris == null || baseUris.Length == 0)
                throw new ArgumentException("At least one base address is needed.", nameof(baseUris));

            // Longest base path first, so a request is matched to the most specific one.
            _baseUris = baseUris.OrderByDescending(x => x.AbsolutePath.Length).ToArray();
        }

        /// <summary>
        /// Sets up the bootstrapper and starts listening; an address already taken throws here.
        /// </summary>
        public void Start()
        {
            if (_listener != null)
                throw new InvalidOperationException("The host is already started.");

            _bootstrapper.GetConventions();
            _statusCodeHandlers = CreateStatusCodeHandlers();

            var listener = new HttpListener();
            foreach (var baseUri in _baseUris)
            {
                var prefix = baseUri.AbsoluteUri;
                listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            }

            listener.Start();
            _listener = listener;

            Task.Run(() => AcceptRequestsAsync(listener));
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private static List<IStatusCodeHandler> CreateStatusCodeHandlers()
        {
            var handlers = new List<IStatusCodeHandler>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(x => x != null).ToArray();
                }

                foreach (var type in types)
                {
                    // Only handlers with a public parameterless constructor are used here, while
                    // Nancy creates them through its container and can inject their dependencies.
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters &&
                        typeof(IStatusCodeHandler).IsAssignableFrom(type) &&
                        type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        handlers.Add((IStatusCodeHandler) Activator.CreateInstance(type));
                    }
                }
            }

            return handlers;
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

                Task.Run(() => ProcessRequest(context));
            }
        }

        private void ProcessRequest(HttpListenerContext listenerContext)
        {
            try
            {
                var context = new NancyContext { Request = new Request(CreateUrl(listenerContext.Request.Url)) };
                context.Response = CreateResponse(context);

                foreach (var handler in _statusCodeHandlers)
                {
                    if (handler.HandlesStatusCode(context.Response.StatusCode, context))
                    {
                        handler.Handle(context.Response.StatusCode, context);
                        break;
                    }
                }

                WriteResponse(context.Response, listenerContext.Response);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                try
                {
                    listenerContext.Response.StatusCode = (int) HttpStatusCode.InternalServerError;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    listenerContext.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private Response CreateResponse(NancyContext context)
        {
            var rootPath = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                foreach (var convention in _bootstrapper.GetConventions().StaticContentsConventions)
                {
                    var response = convention(context, rootPath);
                    if (response != null)
                        return response;
                }

                return new Response { StatusCode = HttpStatusCode.NotFound };
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                return new Response { StatusCode = HttpStatusCode.InternalServerError };
            }
        }

        private Url CreateUrl(Uri requestUri)
        {
            var requestPath = requestUri.AbsolutePath;
            var baseUri = _baseUris.FirstOrDefault(x => requestPath.StartsWith(x.AbsolutePath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                          ?? _baseUris[0];
            var basePath = baseUri.AbsolutePath.TrimEnd('/');

            var path = Uri.UnescapeDataString(requestPath.Substring(Math.Min(basePath.Length, requestPath.Length)));
            if (!path.StartsWith("/"))
                path = "/" + path;

            return new Url
            {
                Scheme = requestUri.Scheme,
                HostName = requestUri.Host,
                Port = requestUri.Port,
                BasePath = basePath,
                Path = path,
                Query = requestUri.Query
            };
        }

        private static void WriteResponse(Response response, HttpListenerResponse listenerResponse)
        {
            // The body is written first so a failing writer still leaves the status unsent.
            var body = new MemoryStream();
            response.Contents?.Invoke(body);

            listenerResponse.StatusCode = (int) response.StatusCode;
            if (response.ContentType != null)
                listenerResponse.ContentType = response.ContentType;

            foreach (var header in response.Headers)
                listenerResponse.Headers[header.Key] = header.Value;

            listenerResponse.ContentLength64 = body.Length;
            if (body.Length > 0)
                listenerResponse.OutputStream.Write(body.GetBuffer(), 0, (int) body.Length);
        }
    }
}
