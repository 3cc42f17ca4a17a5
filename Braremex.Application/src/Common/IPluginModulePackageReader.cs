/*
 * Produces a list of plugin module packages, the same type that the activator turns into modules.
 */
using System.Collections.Generic;
using Braremex.Domain;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of PluginModulePackageReader.
    /// </summary>
    public interface IPluginModulePackageReader
    {
        List<PluginModulePackage> ExtractPluginPackages();
    }
}
