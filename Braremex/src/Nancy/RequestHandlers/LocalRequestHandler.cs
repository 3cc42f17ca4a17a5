/*
 * Serves this assembly's embedded web files. The request path is mapped to a resource name under
 * the assembly's Web folder and passed to the base class, which returns null when no such resource
 * exists so that later handlers can try.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Nancy;
using Nancy.Responses;

namespace Braremex.Nancy.RequestHandlers
{
    [ExcludeFromCodeCoverage]
    public class LocalRequestHandler : RequestHandlerBase
    {
        public Response HandleRequest(NancyContext context)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var embeddedResourceName = DetermineEmbeddedResourceName(executingAssembly, context.Request.Path);
            return CreateResponseFromEmbeddedResource(context, executingAssembly, embeddedResourceName);
        }

        /// <summary>
        /// Maps a request path to "&lt;assembly name&gt;/Web&lt;path&gt;". For example, "" or "/"
        /// becomes ".../Web/index.html", and "licencing" becomes "/licencing" and then
        /// ".../Web/licencing/index.html", while "/app.js" is kept as is.
        /// </summary>
        private static string DetermineEmbeddedResourceName(Assembly assembly, string requestPath)
        {
            var path = requestPath;
            if (string.IsNullOrWhiteSpace(path))
            {
                path = "/";
            }
            else if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }

            if (path == "/")
            {
                path = "/index.html";
            }
            else if (string.Compare(path, "/Authentication", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                     string.Compare(path, "/Licencing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                path += "/index.html";
            }

            // The slashes stay here; the base class turns them into dots when it matches manifest
            // resource names.
            var assemblyName = assembly.GetName().Name;
            return assemblyName + "/Web" + path;
        }
    }
}
