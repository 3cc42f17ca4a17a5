/*
 * Serves one GET route that returns the PurchaseSettings built by the injected legacy settings
 * service. A null service is rejected at construction.
 */
using System;
using System.Web.Http;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("LegacySettings")]
    public class LegacySettingsController: ApiController
    {
        private readonly ILegacySettingsService _legacySettingsService;

        public LegacySettingsController(ILegacySettingsService legacySettingsService)
        {
            _legacySettingsService = legacySettingsService ?? throw new ArgumentNullException(nameof(legacySettingsService));
        }

        [HttpGet]
        [Route("Load")]
        public PurchaseSettings Load()
        {
            return _legacySettingsService.Load();
        }
    }
}
