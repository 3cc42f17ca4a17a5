/*
 * Selects Web API controllers from a list of types collected once at construction. The list covers
 * the plugin assemblies plus every assembly loaded in the AppDomain at that moment, so assemblies
 * loaded later are not searched. For each request the controller name is read from the
 * attribute-routing data of the last sub-route. It is matched case-insensitively against type
 * names ending in "Controller", and the owning plugin's module name is attached to the returned
 * descriptor. Null is returned when no name or no type is found.
 */
using Braremex.Domain.Constants;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Interfaces;
using Braremex.Startup.Activators;

namespace Braremex.Startup
{
    [ExcludeFromCodeCoverage]
    public class WebApiControllerSelector : DefaultHttpControllerSelector
    {
        private readonly HttpConfiguration _configuration;
        private readonly IPluginModuleService _pluginModuleService;
        /// <summary>
        /// Built once in the constructor and only read afterwards.
        /// </summary>
        private readonly List<IControllerType> _controllerTypes;

        public WebApiControllerSelector(HttpConfiguration configuration, IPluginModuleService pluginModuleService) : base(configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _pluginModuleService = pluginModuleService ?? throw new ArgumentNullException(nameof(pluginModuleService));
            _controllerTypes = LoadAllControllerTypes();
        }

        public override HttpControllerDescriptor SelectController(HttpRequestMessage request)
        {
            var controllerName = GetControllerName(request);

            if (string.IsNullOrWhiteSpace(controllerName))
                return null;

            // Example: the name "Orders" matches type OrdersController. If two assemblies define
            // the same type name, the first in the list wins, and plugin assemblies are listed
            // ahead of the others.
            var type = _controllerTypes.FirstOrDefault(x => x.Type.Name.ToLower() == controllerName.ToLower() + "controller");

            if (type == null)
                return null;

            // A new descriptor is built per request, and the module name property is null for
            // controllers outside plugins.
            return new HttpControllerDescriptor(_configuration, controllerName, type.Type)
            {
                Properties =
                {
                    [AppConstants.ModuleNameDescriptorPropertyKey] = type.ModuleName
                }
            };
        }

        private static string GetControllerName(HttpRequestMessage request)
        {
            // Falls back to matching the request against the configured routes when no route data
            // is attached yet.
            var routeData = request.GetRouteData() ?? request.GetConfiguration().Routes.GetRouteData(request);

            if (routeData?.GetSubRoutes().LastOrDefault() is IHttpRouteData subRoute)
            {
                // Attribute routing stores the candidate actions under the "actions" data token;
                // only the first action's controller name is used.
                if (subRoute.Route?.DataTokens["actions"] is HttpActionDescriptor[] actions)
                {
                    if ((actions == null) || (actions.Length < 1))
                        return null;

                    return actions[0].ControllerDescriptor.ControllerName;
                }
            }

            return null;
        }

        private List<IControllerType> LoadAllControllerTypes()
        {
            // Materialised so the assembly lookup below can be repeated for each type.
            var plugins = _pluginModuleService.GetAll().Select(x => new {x.AngularModuleName, x.Assembly}).ToList();
            return plugins
                .Select(p => p.Assembly)
                .Concat(AppDomain.CurrentDomain.GetAssemblies())
                .Distinct()
                .ToList()
                .SelectMany(GetLoadableTypes)
                .Where(t => typeof (IHttpController).IsAssignableFrom(t))
                .Select(type =>
                {
                    // Types from non-plugin assemblies find no plugin here and get a null
                    // ModuleName.
                    var plugin = plugins.FirstOrDefault(p => p.Assembly == type.Assembly);
                    
                    return new ControllerType
                    {
                        ModuleName = plugin?.AngularModuleName,
                        Type = type
                    };
                })
                .Cast<IControllerType>()
                .ToList();
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as nulls in e.Types, so the remaining ones are
                // kept rather than dropping the whole assembly.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
