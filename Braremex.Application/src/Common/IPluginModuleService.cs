using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Headers;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of PluginModuleService: loads plugin modules once per instance and filters them by
    /// module licences.
    /// </summary>
    public interface IPluginModuleService
    {
        List<PluginModule> GetAll();
        List<PluginModule> GetLicencedModulesForSession(Session session);
        List<PluginModuleHeader> LoadHeaders();
    }
}
