/*
 * Handles every 404 from Nancy. It logs the request path at error level and replaces the response
 * body with the "Web.404.html" resource embedded in the entry assembly, leaving the status code as
 * it is. If that resource is missing, the body is written empty.
 */
using System.Diagnostics.CodeAnalysis;

using Nancy;
using Nancy.ErrorHandling;
namespace Braremex.Nancy
{
    using System;
    using System.IO;
    using System.Reflection;
    using Braremex.Common;

    [ExcludeFromCodeCoverage]
    public class StatusCodeHandler : IStatusCodeHandler
    {
        private readonly Log _log = Log.CreateFor<StatusCodeHandler>();

        public bool HandlesStatusCode(HttpStatusCode statusCode, NancyContext context)
        {
            return statusCode == HttpStatusCode.NotFound;
        }

        public void Handle(HttpStatusCode statusCode, NancyContext context)
        {
            this._log.Error($"Returning 404 Not Found for '{context.Request.Path}'");

            var entryAssembly = Assembly.GetEntryAssembly();
            var assemblyName = entryAssembly.GetName().Name;
            var resourceName = $"{assemblyName}.Web.404.html";

            // The resource is opened only when Nancy writes the body, inside this delegate, not
            // while Handle runs.
            context.Response.Contents = stream =>
                                        {
                                            var resource =
                                                entryAssembly.GetManifestResourceStream(resourceName);
                                            resource?.CopyTo(stream);
                                        };
        }
    }
}
