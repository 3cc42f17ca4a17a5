/*
 * Looks up a setting by passing server, class and key to MELRETIXNetSystem.Settings, with empty
 * strings for the other three arguments.
 */
using BRAROZO.Online.Services.GainsightClient.Interfaces;
using MELRETIXNetObjects;

namespace BRAROZO.Online.Services.GainsightClient.Services
{
    public sealed class SettingsService : ISettingsService
    {
        public string GetSetting(string serverName, string settingClass, string settingKey)
        {
            return MELRETIXNetSystem.Settings(serverName, string.Empty, settingClass, settingKey, string.Empty, string.Empty);
        }
    }
}
