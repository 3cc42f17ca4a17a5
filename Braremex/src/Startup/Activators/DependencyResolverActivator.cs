/*
 * Builds and fills the application's dependency resolver in two calls that must run in order.
 * Start creates the resolver with InitialisationModule. RegisterServices then binds the connection
 * string, loads CompositionModule, registers the Gainsight services and loads the plugins' own
 * composition assemblies. During plugin loading, _currentModule tells the AssemblyResolve handler
 * which plugin folder to search for dependencies the runtime cannot find.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Braremex.Common;
using Braremex.Composition;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Application.Common;
using MELRETIX.DependencyResolver;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;

namespace Braremex.Startup.Activators
{
    [ExcludeFromCodeCoverage]
    public static class DependencyResolverActivator
    {
        /// <summary>
        /// Set to each plugin in turn while its modules load, and left pointing at the last plugin
        /// afterwards.
        /// </summary>
        private static PluginModule _currentModule;

        public static IDependencyResolver Start()
        {
            var dependencyResolver = new global::MELRETIX.DependencyResolver.DependencyResolver();

            dependencyResolver.LoadModule(new InitialisationModule());

            return dependencyResolver;
        }

        public static void RegisterServices(IDependencyResolver dependencyResolver, string melretixSystemConnectionString)
        {
            dependencyResolver
                .Bind<IConnectionStringWrapper>()
                .ToConstant(new ConnectionStringWrapper(melretixSystemConnectionString));

            dependencyResolver.LoadModule(new CompositionModule());
            // GainsightActivator resolves IConnectionStringWrapper, so the constant binding above
            // has to come first.
            GainsightActivator.RegisterServices(dependencyResolver);
            LoadCompositionModulesFromPlugins(dependencyResolver);
        }

        private static void LoadCompositionModulesFromPlugins(IDependencyResolver dependencyResolver)
        {
            var plugins = dependencyResolver.Resolve<IPluginModuleService>().GetAll();

            // The handler is attached only around the plugin loop, so lookups into plugin folders
            // happen only while plugin modules load.
            AppDomain.CurrentDomain.AssemblyResolve += OnUnresolvedAssembly;

            foreach (var plugin in plugins)
            {
                var module = _currentModule = plugin;
                // Only ".composition.dll" files are loaded, leaving out
                // braremex.composition.dll, which is loaded as CompositionModule.
                var moduleFiles = module.Files.Where(x => x.Name.EndsWith(".composition.dll")).Where(x => x.Name.EndsWith("braremex.composition.dll") == false);

                foreach (var moduleFile in moduleFiles)
                    dependencyResolver.LoadModule(moduleFile.Path);
            }

            AppDomain.CurrentDomain.AssemblyResolve -= OnUnresolvedAssembly;
        }

        private static Assembly OnUnresolvedAssembly(object sender, ResolveEventArgs args)
        {
            var assemblyFileName = args.Name.Substring(0, args.Name.IndexOf(',')) + ".dll";
            var path = Path.Combine(_currentModule.RootPath, assemblyFileName);

            // Returning null leaves the load unresolved by this handler.
            if (File.Exists(path) == false)
                return null;

            return Assembly.LoadFrom(path);
        }
    }
}
