/*
 * Builds and starts the self-hosted Web API server. Start creates a static configuration for the
 * base address and maps attribute routes. It swaps in container-built controller selector,
 * controller activator and exception handler, and adds the global header filter and the three
 * message handlers. It then sets up JSON-only formatting, wires the dependency resolver and
 * applies size limits from settings. Finally it opens the server, blocking until it is listening.
 * Any failure is logged and rethrown, so the caller still receives the exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Hosting;
using System.Web.Http.SelfHost;
using Braremex.Common;
using Braremex.Filters;
using Braremex.MessageHandlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using MELRETIX.DependencyResolver.WebApi;
using ErrorEventArgs = Newtonsoft.Json.Serialization.ErrorEventArgs;
using SolverenFilters = Braremex.Filters.AddRequiredHeadersFilter;
using Braremex.Domain;

namespace Braremex.Startup.Activators
{
    [ExcludeFromCodeCoverage]
    public class WebApiActivator
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly Log _log = Log.CreateFor<WebApiActivator>();

        public WebApiActivator(IDependencyResolver dependencyResolver)
        {
            if (dependencyResolver == null)
            {
                throw new ArgumentNullException(nameof(dependencyResolver));
            }

            _dependencyResolver = dependencyResolver;
        }

        /// <summary>
        /// Static and set on each Start call, so it holds the configuration of the most recently
        /// started server.
        /// </summary>
        public static HttpSelfHostConfiguration Configuration { get; private set; }

        public void Start(RegistrySettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            try
            {
                // This is plain concatenation. An Address ending in a slash gives a base ending in
                // /API/, while one without a slash glues API onto its last segment.
                var baseAddress = settings.Address + "API/";
                _log.Info($"Initialising API as '{baseAddress}'");

                Configuration = new HttpSelfHostConfiguration(baseAddress);

                // Configure Routes
                Configuration.MapHttpAttributeRoutes(_dependencyResolver.Resolve<WebApiRoutePrefixProvider>());

                //// Configure Dependency Injection

                // Configure Controller Selector
                ConfigureControllerSelector(Configuration);

                // Configure Controller Activator
                ConfigureControllerActivator(Configuration);

                // Configure Filters
                ConfigureFilters(Configuration);

                // Configure Message Handlers
                ConfigureMessageHandlers(Configuration);

                // Configure Formatters
                ConfigureFormatters(Configuration);

                //// Other

                // Dependency Resolver
                ConfigureDependencyResolver(Configuration);

                // Configure From Application Settings
                ConfigureFromApplicationSettings(Configuration, settings);

                // Start the server
                RunWebApi(Configuration);
            }
            // ReSharper disable once CatchAllClause
            catch
            {
                _log.Warning("An exception has occurred whilst attempting to initialise the API.");
                throw;
            }

            // Logged only when every step, including opening the server, returned without
            // throwing.
            _log.Info("API initialised successfully.");
        }

        private void ConfigureControllerSelector(HttpSelfHostConfiguration config)
        {
            // Replacing the selector matters to the session and licence handlers, which fetch
            // IHttpControllerSelector from these services to find a request's controller.
            config.Services.Replace(
                typeof(IHttpControllerSelector),
                _dependencyResolver.Resolve<WebApiControllerSelector>(
                    new ConstructorArgument(typeof(HttpConfiguration), config)));
        }

        private void ConfigureControllerActivator(HttpSelfHostConfiguration config)
        {
            config.Services.Replace(
                typeof(IHttpControllerActivator),
                _dependencyResolver.Resolve<WebApiControllerActivator>());
        }

        private void ConfigureDependencyResolver(HttpSelfHostConfiguration config)
        {
            _dependencyResolver.ConfigureWebApi(config);
        }

        private void ConfigureFromApplicationSettings(HttpSelfHostConfiguration config, RegistrySettings settings)
        {
            // Zero or negative values leave the self-host defaults in place.
            if (settings.MaxReceivedMessageSize > 0)
            {
                config.MaxReceivedMessageSize = settings.MaxReceivedMessageSize;
            }

            if (settings.MaxBufferSize > 0)
            {
                config.MaxBufferSize = settings.MaxBufferSize;
            }
        }

        private void ConfigureFormatters(HttpSelfHostConfiguration config)
        {
            // With the XML formatter removed, response bodies are written as JSON whatever Accept
            // header the client sends.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            config.Formatters.JsonFormatter.SerializerSettings.Error = HandleSerialisationError;
            config.Formatters.JsonFormatter.SerializerSettings.Formatting = Formatting.Indented;
            // Camel-case names, ignored reference loops and omitted null members shape every JSON
            // response body.
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            config.Formatters.JsonFormatter.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            // DateTime values are converted to the server's local time zone when written and read.
            config.Formatters.JsonFormatter.SerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Local;
        }

        private void ConfigureFilters(HttpSelfHostConfiguration config)
        {
            // Registered as a global filter, so every action response gets the cache and security
            // headers.
            config.Filters.Add(_dependencyResolver.Resolve<SolverenFilters>());
        }

        private void ConfigureMessageHandlers(HttpSelfHostConfiguration config)
        {
            config.Services.Replace(
                typeof(IExceptionHandler),
                _dependencyResolver.Resolve<GlobalExceptionHandler>());
            // Web API runs message handlers in the order they are added. A request therefore
            // passes the session check first, then the consumer key check, then the licence check,
            // which comes after the session handler has stored the session.
            config.MessageHandlers.Add(_dependencyResolver.Resolve<SessionTokenHandler>());
            config.MessageHandlers.Add(_dependencyResolver.Resolve<ConsumerKeyHandler>());
            config.MessageHandlers.Add(_dependencyResolver.Resolve<ModuleLicenceHandler>());
        }

        private void RunWebApi(HttpSelfHostConfiguration config)
        {
            try
            {
                // Wait blocks Start until the server is listening. A failure arrives wrapped in an
                // AggregateException, which is logged here and then logged again as a warning in
                // Start.
                new HttpSelfHostServer(config).OpenAsync().Wait();
            }
            // ReSharper disable once CatchAllClause
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        private void HandleSerialisationError(object sender, ErrorEventArgs args)
        {
            _log.Error(args.ErrorContext.Error.Message);
            // Marking the error handled lets Json.NET skip the failing member and carry on. A bad
            // property is then logged by its message alone instead of failing the whole response.
            args.ErrorContext.Handled = true;
        }
    }
}
