/*
 * Configures Nancy so that static-content requests pass through up to three handlers in order. A
 * handler that returns null lets the next one try. When the configured address uses https, the
 * redirect handler comes first and sends plain-http requests to https. After that, this assembly's
 * embedded web files are tried, and then plugin module files.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Nancy;
using Nancy.Conventions;

using Braremex.Domain;
using Braremex.Nancy.RequestHandlers;

namespace Braremex.Nancy
{
    [ExcludeFromCodeCoverage]
    public class NancyBootstrapper : DefaultNancyBootstrapper
    {
        private readonly RegistrySettings _settings;
        private readonly UnsecureRequestHandler _unsecureRequestHandler;
        private readonly LocalRequestHandler _localRequestHandler;
        private readonly PluginModuleRequestHandler _pluginModuleRequestHandler;

        public NancyBootstrapper(
            RegistrySettings settings,
            UnsecureRequestHandler unsecureRequestHandler,
            LocalRequestHandler localRequestHandler,
            PluginModuleRequestHandler pluginModuleRequestHandler
        )
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _unsecureRequestHandler = unsecureRequestHandler ?? throw new ArgumentNullException(nameof(unsecureRequestHandler));
            _localRequestHandler = localRequestHandler ?? throw new ArgumentNullException(nameof(localRequestHandler));
            _pluginModuleRequestHandler = pluginModuleRequestHandler ?? throw new ArgumentNullException(nameof(pluginModuleRequestHandler));
        }

        protected override void ConfigureConventions(NancyConventions conventions)
        {
            // The address must be an absolute URI, or this constructor throws and setup stops.
            var serverUri = new Uri(_settings.Address, UriKind.Absolute);
            if (serverUri.Scheme == "https")
            {
                // Each lambda ignores rootPath; the handlers work only from the request in the
                // context.
                conventions.StaticContentsConventions.Add((context, rootPath) => _unsecureRequestHandler.HandleRequest(context));
            }

            conventions.StaticContentsConventions.Add((context, rootPath) => _localRequestHandler.HandleRequest(context));
            conventions.StaticContentsConventions.Add((context, rootPath) => _pluginModuleRequestHandler.HandleRequest(context));

            base.ConfigureConventions(conventions);
        }
    }
}
