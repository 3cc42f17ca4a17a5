/*
 * Serves the list of plugin modules, which the constructor builds once by reading plugin packages
 * and turning them into PluginModule objects through the injected activator, then holds in a
 * cache. Callers get the full list, a per-user list filtered by module licences, or name and
 * version headers. When a debugger is attached, each public call first re-reads every module's
 * config file, so stylesheet and script edits show without a restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.XPath;

using Braremex.Domain;
using Braremex.Domain.Constants;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Headers;

namespace Braremex.Application
{
    using Common;

    [ExcludeFromCodeCoverage]
    public class PluginModuleService : IPluginModuleService
    {
        private readonly IPluginModulePackageReader _packageReader;
        private readonly IPluginModuleActivator _activator;
        private readonly ILicenceService _licenceService;

        /// <summary>
        /// Filled once by LoadPluginsIntoCache; GetAll and the super-user path return this same
        /// list instance, so callers share it and can change it.
        /// </summary>
        private List<PluginModule> _cachedPluginModules;

        public PluginModuleService(IPluginModulePackageReader packageReader, IPluginModuleActivator activator, ILicenceService licenceService)
        {
            _packageReader = packageReader ?? throw new ArgumentNullException("packageReader");
            _activator = activator ?? throw new ArgumentNullException("activator");
            _licenceService = licenceService ?? throw new ArgumentNullException("licenceService");

            LoadPluginsIntoCache();
        }

        public List<PluginModule> GetAll()
        {
            if (Debugger.IsAttached)
            {
                UpdateConfigFileChanges();
            }

            return _cachedPluginModules;
        }

        public List<PluginModule> GetLicencedModulesForSession(Session session)
        {
            if (Debugger.IsAttached)
            {
                UpdateConfigFileChanges();
            }

            // This user ID skips licence checks and gets every cached module.
            if (session.UserId == "SUPADMIN")
            {
                return _cachedPluginModules;
            }

            List<Domain.Licencing.ModuleLicence> licences = _licenceService.Licences();

            // A licence counts until the end of its expiry day: an expiry of 10:00 on the 5th
            // becomes midnight starting the 6th, so it still passes at 23:59 on the 5th. Licences
            // with no expiry date are excluded. The query is lazy and runs again for each module
            // tested below.
            IEnumerable<string> licencedModuleNames = licences
                .Where(l => l.ExpiryDate.HasValue && l.ExpiryDate.Value.Date.AddDays(1) >= DateTime.Now)
                .Where(l => l.NamedUsers.Contains(session.UserId))
                .Select(l => l.ModuleName);

            // The documentation package is returned to every user whether or not it is licenced.
            return _cachedPluginModules.Where(m => licencedModuleNames.Contains(m.AngularModuleName) || m.DisplayName.Equals(AppConstants.DocumentationPackageName)).ToList();
        }

        public List<PluginModuleHeader> LoadHeaders()
        {
            if (Debugger.IsAttached)
            {
                UpdateConfigFileChanges();
            }

            return _cachedPluginModules.Select(m => new PluginModuleHeader
            {
                Name = m.AngularModuleName,
                Version = m.Version
            }).ToList();
        }

        private void LoadPluginsIntoCache()
        {
            List<PluginModulePackage> packages = _packageReader.ExtractPluginPackages();
            _cachedPluginModules = _activator.CreateModulesFromPackages(packages);
        }
        
        /// <summary>
        /// Only stylesheet and script paths are refreshed, in place on the cached objects; other
        /// module data stays as first loaded.
        /// </summary>
        private void UpdateConfigFileChanges()
        {
            foreach (PluginModule module in _cachedPluginModules)
            {
                XPathNavigator xnav = Braremex.Common.XPathUtilities.CreateNavigatorFromFilePath(module.Files.GetConfigFile().Path);

                module.StylesheetPaths = xnav.SelectToList("/configuration/Stylesheets/Stylesheet");
                module.ScriptPaths = xnav.SelectToList("/configuration/Scripts/Script");
            }
        }
    }
}
