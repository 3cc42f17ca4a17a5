/*
 * Turns a whole list of plugin module packages into plugin module instances in one call.
 */
using System.Collections.Generic;
using Braremex.Domain;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of PluginModuleActivator.
    /// </summary>
    public interface IPluginModuleActivator
    {
        List<PluginModule> CreateModulesFromPackages(List<PluginModulePackage> packages);
    }
}
