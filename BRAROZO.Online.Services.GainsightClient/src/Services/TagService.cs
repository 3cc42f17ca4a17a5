/*
 * Loads the tag by reading the TAG key of the GAINSIGHT setting class through the injected
 * settings service. The server name is fixed when the service is constructed.
 */
using BRAROZO.Online.Services.GainsightClient.Interfaces;

namespace BRAROZO.Online.Services.GainsightClient.Services
{
    public class TagService : ITagService
    {
        private const string SettingClass = "GAINSIGHT";
        private const string SettingKey = "TAG";

        private readonly string _serverName;
        private readonly ISettingsService _settingsService;

        public TagService(ISettingsService settingsService, string serverName)
        {
            _settingsService = settingsService;
            _serverName = serverName;
        }

        /// <summary>
        /// Each call reads the setting again, because nothing is cached here.
        /// </summary>
        public string LoadTag()
        {
            return _settingsService.GetSetting(_serverName, SettingClass, SettingKey);
        }
    }
}
