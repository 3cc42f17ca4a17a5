using System;
using Braremex.Domain.Requests;

namespace Braremex.Application.Common
{
    /// <summary>
    /// Contract of ModuleSettingService: stores module settings as JSON, either shared per module or
    /// per user, using the supplied contract resolver for both serializing and deserializing so stored
    /// values round-trip with the same naming.
    /// </summary>
    public interface IModuleSettingService : IDisposable
    {
        void SaveSetting(SaveModuleSettingRequest request);
        void SaveSettingForCurrentUser(SaveModuleSettingRequest request);
        T LoadSetting<T>(LoadModuleSettingRequest request);
        object LoadSetting(LoadModuleSettingRequest request);
        T LoadSettingForUser<T>(LoadModuleSettingRequest request);
        object LoadSettingForUser(LoadModuleSettingRequest request);
        T LoadSettingForCurrentUser<T>(LoadModuleSettingRequest request);
        object LoadSettingForCurrentUser(LoadModuleSettingRequest request);
        void SaveSettingForUser(SaveModuleSettingRequest request);
    }
}
