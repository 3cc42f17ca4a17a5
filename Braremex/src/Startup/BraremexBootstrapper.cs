/*
 * Starts the host: it builds a dependency resolver, reads settings from the registry, checks and
 * normalises them, builds a connection string, registers services, starts the Nancy and Web API
 * hosts, and then hooks process-wide handlers for unhandled exceptions and unresolved assemblies.
 * The settings object is bound into the resolver as a constant, so the later changes to it reach
 * everything that resolves it. Each step depends on the one before it: the connection string needs
 * checked settings, and the hosts need registered services. Any exception thrown along the way
 * leaves the initialised flag false.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using Braremex.Startup.Activators;
using MELRETIX.DependencyResolver.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Braremex.Startup
{
    [ExcludeFromCodeCoverage]
    public static class BraremexBootstrapper
    {
        private static readonly Log Log = Log.CreateFor(nameof(BraremexBootstrapper));
        /// <summary>
        /// Set only after every step succeeds, so a failed start can be tried again.
        /// </summary>
        private static bool _isInitialisedWithHosting;

        /// <summary>
        /// A second call after a successful start throws. A call after a failed start runs from the
        /// beginning and builds a new resolver.
        /// </summary>
        public static void Initialise()
        {
            Log.Debug("Initialising bootstrapper...");

            if (_isInitialisedWithHosting)
            {
                Log.Error("The bootstrapper is already initialised.");
                throw new FrameworkException("The bootstrapper has already been initialised.");
            }

            var dependencyResolver = DependencyResolverActivator.Start();
            var settings = LoadSettingsFromRegistry(dependencyResolver);

            // Settings are checked before any hosting starts; a missing server name, address or
            // consumer key throws.
            ValidateSettings(settings);

            if (!settings.Address.EndsWith("/"))
                settings.Address += "/";

            // The customer code passed here may already have been filled in from the server name
            // by ValidateSettings.
            Log.VerboseMode = settings.VerboseMode;
            Log.SetCustomerCode(settings.CustomerCode);

            // The connection string service comes from the resolver as it stands after Start,
            // because RegisterServices has not yet run.
            var connectionString = CreateConnectionString(dependencyResolver, settings.ServerName);

            // Services need the connection string, so they are registered after settings are
            // loaded and before either web host starts.
            DependencyResolverActivator.RegisterServices(dependencyResolver, connectionString);
            StartNancy(dependencyResolver, settings);
            StartWebApi(dependencyResolver, settings);

            // These handlers are hooked only after both hosts have started, so
            // OnUnhandledException does not log exceptions raised during start-up.
            SubscribeToUnhandledExceptions();
            SubscribeToUnresolvedAssemblies();

            _isInitialisedWithHosting = true;

            Log.Debug("Bootstrapper initialised successfully.");
        }

        private static RegistrySettings LoadSettingsFromRegistry(IDependencyResolver dependencyResolver)
        {
            Log.Debug("Loading settings from registry");

            // Each registry value is read under the name of the matching RegistrySettings
            // property, so renaming a property changes which registry value is read.
            var registryEditor = dependencyResolver.Resolve<IRegistryEditor>();
            var settings = new RegistrySettings
            {
                Address = registryEditor.GetValueAs<string>(nameof(RegistrySettings.Address)),
                MaxBufferSize = registryEditor.GetValueAs<int>(nameof(RegistrySettings.MaxBufferSize)),
                MaxReceivedMessageSize = registryEditor.GetValueAs<long>(nameof(RegistrySettings.MaxReceivedMessageSize)),
                ServerName = registryEditor.GetValueAs<string>(nameof(RegistrySettings.ServerName)),
                VerboseMode = registryEditor.GetValueAs<bool>(nameof(RegistrySettings.VerboseMode)),
                ConsumerKeys = registryEditor.GetValuesAs<string>(nameof(RegistrySettings.ConsumerKeys)),
                EnableDocumentation = registryEditor.GetValueAs<bool>(nameof(RegistrySettings.EnableDocumentation)),
                CustomerCode = registryEditor.GetValueAs<string>(nameof(RegistrySettings.CustomerCode))
            };

            // Bound as a single shared instance, so the later edits to Address and CustomerCode
            // are seen by anything that resolves it.
            dependencyResolver
                .Bind<RegistrySettings>()
                .ToConstant(settings);

            return settings;
        }

        private static void ValidateSettings(RegistrySettings settings)
        {
            Log.Debug("Validating settings");

            if (settings == null)
                throw new FrameworkException("settings are null.");
            if (string.IsNullOrWhiteSpace(settings.ServerName))
                throw new FrameworkException("ServerName is missing.");
            if (string.IsNullOrWhiteSpace(settings.Address))
                throw new FrameworkException("Address is missing.");

            Uri uri;
            // Because the kind is Absolute, a relative address such as "api/" is rejected, and the
            // message adds the address in parentheses.
            if (!Uri.TryCreate(settings.Address, UriKind.Absolute, out uri))
                throw new FrameworkException("Address is not a valid URI." + $"({settings.Address})");
            // An empty consumer key list is rejected in the same way as a null one.
            if (settings.ConsumerKeys == null || !settings.ConsumerKeys.Any())
                throw new FrameworkException("No consumer keys have been configured");
            // The server name is used when no customer code is set.
            if (string.IsNullOrWhiteSpace(settings.CustomerCode))
                settings.CustomerCode = settings.ServerName;

            Log.Debug("Settings validated");
        }

        private static string CreateConnectionString(IDependencyResolver dependencyResolver, string serverName)
        {
            return dependencyResolver
                .Resolve<IConnectionStringService>()
                .CreateConnectionString(serverName);
        }

        private static void StartNancy(IDependencyResolver dependencyResolver, RegistrySettings settings)
        {
            dependencyResolver
                .Resolve<NancyActivator>()
                .Start(settings);
        }

        private static void StartWebApi(IDependencyResolver dependencyResolver, RegistrySettings settings)
        {
            dependencyResolver
                .Resolve<WebApiActivator>()
                .Start(settings);
        }

        private static void SubscribeToUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private static void SubscribeToUnresolvedAssemblies()
        {
            AppDomain.CurrentDomain.AssemblyResolve += OnUnresolvedAssembly;
        }

        /// <summary>
        /// This handler stays attached for the life of the process and probes the folder of this
        /// assembly. DependencyResolverActivator's handler, by contrast, searches a plugin's folder
        /// only while plugins are loading.
        /// </summary>
        private static Assembly OnUnresolvedAssembly(object sender, ResolveEventArgs args)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // Nothing is probed when this assembly is the entry assembly, since its folder is
            // already searched.
            if (Assembly.GetEntryAssembly() == executingAssembly) return null;

            var assemblyFileName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
            var path = Path.Combine(Path.GetDirectoryName(executingAssembly.Location), assemblyFileName);

            // When the file is not found, null is returned, so this handler loads nothing and the
            // assembly stays unresolved here.
            if (!File.Exists(path))
                return null;

            return Assembly.LoadFrom(path);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;

            // ExceptionObject need not be an Exception, and then this line throws.
            Log.Error(exception, $"Unhandled exception occurred of type '{exception.GetType().Name}'");
        }
    }
}
