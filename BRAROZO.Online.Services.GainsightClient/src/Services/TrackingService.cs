/*
 * Builds both halves of the tracking data. The product context comes straight from values given to
 * the constructor. The account identity comes from three settings in the GLOBAL class, read for
 * the server fixed at construction. The two loaders share no state, so they can be called in any
 * order.
 */
using System;
using BRAROZO.Online.Services.GainsightClient.Interfaces;
using BRAROZO.Online.Services.GainsightClient.Models;
using MELRETIXNetObjects;

namespace BRAROZO.Online.Services.GainsightClient.Services
{
    public class TrackingService : ITrackingService
    {
        private const string SettingClass = "GLOBAL";
        private const string SiteSector = "SITE_SECTOR";
        private const string SiteModel = "SITE_MODEL";
        private const string CustomerName = "CUSTOMER_NAME";

        private readonly string _serverName;
        private readonly string _productName;
        private readonly Version _version;
        private readonly ISettingsService _settingsService;

        public TrackingService(ISettingsService settingsService, string serverName, string productName, Version version)
        {
            _settingsService = settingsService;
            _serverName = serverName;
            _productName = productName;
            _version = version;
        }

        /// <summary>
        /// Creates a new context on every call from the stored product name and version, and reads
        /// no settings.
        /// </summary>
        public GlobalContext LoadGlobalContext()
        {
            return new GlobalContext(_productName, _version);
        }

        public AccountIdentity LoadAccountAttributes()
        {            
            // Sector and model are stored as setting text and converted to int here;
            // AccountIdentity later maps each int to an enum name.
            var site_sector = CUtils.VarAsInt(_settingsService.GetSetting(_serverName, SettingClass, SiteSector));
            var site_model = CUtils.VarAsInt(_settingsService.GetSetting(_serverName, SettingClass, SiteModel));
            // The customer name is passed on as the raw setting text, with no conversion.
            var customer_name = _settingsService.GetSetting(_serverName, SettingClass, CustomerName);

            return new AccountIdentity(site_sector, site_model, customer_name);
        }
    }
}
