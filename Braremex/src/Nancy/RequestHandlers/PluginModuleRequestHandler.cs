/*
 * Serves the static files of plugin modules for request paths under /PluginModules/. HandleRequest
 * picks a plugin by its UrlPrefix, strips the segment and prefix to get a file path relative to
 * that plugin, and passes the plugin and path to CreateResponseFromPluginModule only when the
 * plugin's Files contain that path. Each failed check returns null instead of a response.
 */
using Braremex.Application.Common;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Braremex.Domain;
using Nancy;

namespace Braremex.Nancy.RequestHandlers
{
    [ExcludeFromCodeCoverage]
    public class PluginModuleRequestHandler : RequestHandlerBase
    {
        private readonly IPluginModuleService _pluginModuleService;

        public PluginModuleRequestHandler(IPluginModuleService pluginModuleService)
        {
            _pluginModuleService = pluginModuleService ?? throw new ArgumentNullException(nameof(pluginModuleService));
        }
        public Response HandleRequest(NancyContext context)
        {
            if (context.Request.Path.StartsWith("/PluginModules/") == false)
                return null;

            var pluginModule = MatchPluginModuleToRequest(context.Request.Path);

            if (pluginModule == null)
                return null;

            var filePath = DetermineFilePath(pluginModule, context.Request.Path);

            if (pluginModule.Files.ContainsFile(filePath) == false)
                return null;

            return CreateResponseFromPluginModule(context, pluginModule, filePath);
        }

        private PluginModule MatchPluginModuleToRequest(string requestPath)
        {
            // The first plugin in GetAll order whose prefix matches wins, and the match is a raw
            // string start, so a prefix "rep" also matches "/PluginModules/reports/app.js".
            return _pluginModuleService.GetAll().FirstOrDefault(x => requestPath.StartsWith("/PluginModules/" + x.UrlPrefix));
        }

        private static string DetermineFilePath(PluginModule pluginModule, string requestPath)
        {
            // Example: "/PluginModules/reports/app.js" with UrlPrefix "reports" becomes "/app.js",
            // then "app.js"; "/PluginModules/reports" or "/PluginModules/reports/" becomes empty
            // and falls back to "index.html".
            var path = requestPath.Replace("/PluginModules/" + pluginModule.UrlPrefix, string.Empty);

            if (path.StartsWith("/"))
                path = path.TrimStart('/');

            if (string.IsNullOrWhiteSpace(path))
                path = "index.html";

            return path;
        }
    }
}
