/*
 * Adds the owning plugin's UrlPrefix in front of the attribute route prefix of controllers that
 * live in a plugin assembly. Controllers from other assemblies keep their own prefix unchanged.
 * The plugin list is read once at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Braremex.Application.Common;
using Braremex.Domain;

namespace Braremex.Startup
{
    [ExcludeFromCodeCoverage]
    public class WebApiRoutePrefixProvider : DefaultDirectRouteProvider
    {
        private readonly List<PluginModule> _pluginModules;

        public WebApiRoutePrefixProvider(IPluginModuleService pluginModuleService)
        {
            if(pluginModuleService == null)
                throw new ArgumentNullException(nameof(pluginModuleService));

            _pluginModules = pluginModuleService.GetAll();
        }

        protected override string GetRoutePrefix(HttpControllerDescriptor controllerDescriptor)
        {
            var path = base.GetRoutePrefix(controllerDescriptor);
            // SingleOrDefault throws if two plugins report the same assembly.
            var belongsToPluginModule = _pluginModules.SingleOrDefault(x => x.Assembly == controllerDescriptor.ControllerType.Assembly);

            if (belongsToPluginModule == null)
                return path;

            // Example: UrlPrefix "reports" with RoutePrefix "api/items" gives "reports/api/items".
            // With no RoutePrefix the result is just "reports".
            if (string.IsNullOrWhiteSpace(path))
                return belongsToPluginModule.UrlPrefix ?? "";

            return belongsToPluginModule.UrlPrefix + "/" + path;
        }
    }
}
