/*
 * Contract for reading one named setting for a given server.
 */
namespace BRAROZO.Online.Services.GainsightClient.Interfaces
{
    public interface ISettingsService
    {
        string GetSetting(string serverName, string settingClass, string settingKey);
    }
}
