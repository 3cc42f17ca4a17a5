/*
 * Builds plugin module descriptors from extracted packages and, when a debugger is attached, from
 * the running program's own working directory. Each candidate goes through the same steps: find
 * the module config file, read and check it with ReadConfigFileIntoPlugin, load the entry
 * assembly, then set the version and file set and pull the optional header and footer pages. A
 * failure for one candidate is logged and that candidate is dropped, so one bad package does not
 * stop the others.
 */
using Braremex.Application.Common;
using Braremex.Common;
using Braremex.Documentation;
using Braremex.Domain;
using Braremex.Domain.Constants;
using Braremex.Domain.Exceptions;
using Braremex.Domain.ExtentionMethods;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Braremex.Application.Utilities
{
    [ExcludeFromCodeCoverage]
    public class PluginModuleActivator : IPluginModuleActivator
    {
        private readonly Log _log = Log.CreateFor<PluginModuleActivator>();

        /// <summary>
        /// Returns a new list on each call. A module from the entry assembly, if there is one,
        /// comes first, followed by package modules in the order given. Packages that fail produce
        /// no entry, so the result can be shorter than the input or empty.
        /// </summary>
        public List<PluginModule> CreateModulesFromPackages(List<PluginModulePackage> packages)
        {
            _log.Debug("Searching for plugin modules...");

            var pluginModules = new List<PluginModule>();

            if (Debugger.IsAttached)
            {
                var pluginModuleFromEntryAssembly = AttemptToCreatePluginFromEntryAssembly();
                if (pluginModuleFromEntryAssembly != null) { pluginModules.Add(pluginModuleFromEntryAssembly); }
            }

            foreach (var package in packages)
            {
                var pluginModuleFromPackage = AttemptToCreatePluginFromPackage(package);
                if (pluginModuleFromPackage != null) { pluginModules.Add(pluginModuleFromPackage); }
            }

            _log.Debug($"{pluginModules.Count} plugin module(s) found.");

            return pluginModules;
        }

        private PluginModule AttemptToCreatePluginFromPackage(PluginModulePackage package)
        {
            _log.Debug($"Searching '{package.OriginalPackageName}'...");

            var configFile = package.GetConfigFile();
            if (configFile == null)
            {
                _log.Error("No module config file was found.");
                return null;
            }

            try
            {
                var plugin = ReadConfigFileIntoPlugin(configFile.Path);
                // The match is a case-insensitive suffix test on the file name, so an
                // EntryProjectName of "Sales" accepts "bin/Sales.exe" or "bin/Sales.EXE". If more
                // than one file matches, SingleOrDefault throws and the catch below drops the
                // package.
                var entryProject = package.SingleOrDefault(x => x.Name.EndsWith($"{plugin.EntryProjectName}.exe", StringComparison.OrdinalIgnoreCase));

                // The documentation package ships no executable, so its assembly comes from
                // DocumentationAssembly and RootPath is left unset on this branch.
                if (entryProject == null && package.OriginalPackageName == AppConstants.DocumentationPackageName)
                {
                    plugin.Assembly = DocumentationAssembly.Get();
                }
                else
                {
                    if (entryProject == null)
                    {
                        _log.Error($"The entry project '{plugin.EntryProjectName}' was not found.");
                        return null;
                    }

                    plugin.Assembly = Assembly.LoadFrom(entryProject.Path);
                    plugin.RootPath = Path.GetDirectoryName(entryProject.Path);
                }

                // A blank config field, an assembly that cannot be loaded or a failing version
                // read all end in the catch block, which logs the error and returns null.
                plugin.Version = plugin.Assembly.GetName().Version.ToString();
                plugin.Files = package;

                // Must run after Files is assigned, because it reads the pages through
                // plugin.Files.
                ExtractHeaderAndFooterPages(plugin);

                _log.Debug($"'{plugin.DisplayName}' plugin module found in '{package.OriginalPackageName}'.");

                return plugin;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        private PluginModule AttemptToCreatePluginFromEntryAssembly()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var entryAssemblyName = entryAssembly?.GetName().Name;

            // The host program is never treated as a module. The check compares the exact assembly
            // name "Braremex", and the comparison is case-sensitive.
            if (entryAssemblyName == AppConstants.MainAssemblyName) 
            { 
                return null; 
            }

            _log.Debug($"Searching entry assembly...");

            // The working directory is converted to forward slashes, the same form that
            // GetFilesMatchingFilters returns, so the prefix removal below matches. For example, a
            // working directory "C:/app" turns "C:/app/bin/x.dll" into "bin/x.dll".
            var workingDirectory = Directory.GetCurrentDirectory().ConvertToForwardSlashes();

            var files = GetFilesMatchingFilters(workingDirectory, AppConstants.PermittedFileStoreTypes, SearchOption.AllDirectories);
            var package = new PluginModulePackage(entryAssemblyName);

            foreach (var file in files)
            {
                var relativePath = file.Replace(workingDirectory + "/", string.Empty);
                // Files under the obj folder at the top of the working directory are left out of
                // the package.
                if (relativePath.StartsWith("obj/"))
                    continue;
                package.AddFile(relativePath, file);
            }

            var configFile = package.GetConfigFile();
            if (configFile == null)
            {
                _log.Debug("No module config file was found in the entry assembly.");
                return null;
            }

            try
            {
                var plugin = ReadConfigFileIntoPlugin(configFile.Path);

                // Loads the already running entry assembly from its location. Unlike the package
                // path, this path does not set RootPath.
                plugin.Assembly = Assembly.LoadFrom(entryAssembly.Location);
                plugin.Version = plugin.Assembly.GetName().Version.ToString();
                plugin.Files = package;

                ExtractHeaderAndFooterPages(plugin);

                _log.Debug($"'{plugin.DisplayName}' plugin module found in the entry assembly.");

                return plugin;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Parses the config into a PluginModule and requires five fields to be non-blank, checked
        /// in a fixed order. The first blank field raises EmptyArgumentException naming it, and
        /// both callers catch that and return null.
        /// </summary>
        private static PluginModule ReadConfigFileIntoPlugin(string moduleConfigFilePath)
        {
            var module = PluginModule.FromNavigator(moduleConfigFilePath.CreateNavigatorFromFilePath());

            if (string.IsNullOrWhiteSpace(module.EntryProjectName)) 
            {
                throw new EmptyArgumentException(nameof(PluginModule.EntryProjectName));
            }
            if (string.IsNullOrWhiteSpace(module.DisplayName)) 
            {
                throw new EmptyArgumentException(nameof(PluginModule.DisplayName));
            }
            if (string.IsNullOrWhiteSpace(module.AngularModuleName))
            {
                throw new EmptyArgumentException(nameof(PluginModule.AngularModuleName));
            }
            if (string.IsNullOrWhiteSpace(module.UrlPrefix)) 
            { 
                throw new EmptyArgumentException(nameof(PluginModule.UrlPrefix)); 
            }
            if (string.IsNullOrWhiteSpace(module.IconClass))
            {
                throw new EmptyArgumentException(nameof(PluginModule.IconClass));
            }

            return module;
        }

        /// <summary>
        /// Splits a pipe-separated pattern list such as "*.dll|*.html" and runs one directory
        /// search per pattern, joining the results in pattern order. A file that matches two
        /// patterns is returned twice.
        /// </summary>
        private static IEnumerable<string> GetFilesMatchingFilters(string sourceFolder, string filters, SearchOption searchOption)
        {
            return filters
                .Split('|')
                .SelectMany(filter => Directory.GetFiles(sourceFolder, filter, searchOption))
                .Select(x => x.ConvertToForwardSlashes());
        }

        /// <summary>
        /// Header and footer pages are optional; when a file is absent, the matching content
        /// property keeps its value.
        /// </summary>
        private static void ExtractHeaderAndFooterPages(PluginModule plugin)
        {
            if (plugin.Files.ContainsFile("header.html"))
            {
                plugin.HeaderContent = plugin.Files.GetText("header.html");
            }
            if (plugin.Files.ContainsFile("footer.html"))
            {
                plugin.FooterContent = plugin.Files.GetText("footer.html");
            }
        }
    }
}
