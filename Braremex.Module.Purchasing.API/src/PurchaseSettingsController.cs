/*
 * Validates and saves purchasing settings through the module setting service, all under the module
 * name purchasing. Document-wide settings are saved under PurchasingSettings with SaveSetting.
 * User settings and favourites go through SaveSettingForCurrentUser under the names userSettings
 * and favourites. Each action null-checks its body and runs a FluentValidation validator. A failed
 * validation throws FrameworkException with a fixed message, so nothing from an invalid body is
 * saved.
 */
using System;
using System.Web.Http;
using Braremex.Application.Common;
using Braremex.Domain.Requests;
using Braremex.Domain.Exceptions;
using FluentValidation.Results;
using Braremex.Module.Purchasing.Application.Validators;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("Settings")]
    public class PurchaseSettingsController : ApiController
    {
        private readonly IModuleSettingService _moduleSettingService;
        /// <summary>
        /// Every request built here uses this module name. QuickAuthorisationController reads the
        /// same module and PurchasingSettings name when it loads settings.
        /// </summary>
        private const string ModuleName = "purchasing";
        private const string SettingName = "PurchasingSettings";


        public PurchaseSettingsController(IModuleSettingService moduleSettingService)
        {
            if (moduleSettingService == null){ throw new ArgumentNullException(nameof(moduleSettingService));}
            _moduleSettingService = moduleSettingService;
        }

        [Route("SaveDocumentSettings")]
        [HttpPost]
        public void SaveDocumentSettings(PurchaseSettings purchaseSettings)
        {
            if(purchaseSettings == null){ throw new ArgumentNullException(nameof(purchaseSettings));}

            var validator = new PurchaseSettingsValidator();
            ValidationResult validationResult = validator.Validate(purchaseSettings);

            // Only a generic message is thrown, and the individual errors in validationResult are
            // not passed on.
            if (!validationResult.IsValid) { throw new FrameworkException("Settings are invalid"); }

            var request = new SaveModuleSettingRequest
            {
                ModuleName = ModuleName,
                SettingName = SettingName,
                Value = purchaseSettings
            };
            _moduleSettingService.SaveSetting(request);
        }

        [Route("SaveUserSettings")]
        [HttpPost]
        public void SaveUserSettings(PurchaseUserSettings purchaseUserSettings)
        {
            if (purchaseUserSettings == null) { throw new ArgumentNullException(nameof(purchaseUserSettings)); }

            var validator = new PurchaseUserSettingsValidator();
            ValidationResult validationResult = validator.Validate(purchaseUserSettings);

            if (!validationResult.IsValid) { throw new FrameworkException("User settings are invalid"); }

            var request = new SaveModuleSettingRequest
            {
                Value = purchaseUserSettings,
                ModuleName = ModuleName,
                SettingName = "userSettings"
            };
            _moduleSettingService.SaveSettingForCurrentUser(request);
        }

        [Route("SaveFavourites")]
        [HttpPost]
        public void SaveFavourites(PurchasingFavouritesRequest favourites)
        {
            if (favourites == null) { throw new ArgumentNullException(nameof(favourites)); }

            var validator = new FavouritesCollectionValidatior();
            ValidationResult validationResult;

            // A null or empty Search list skips validation and is still saved as part of the
            // request.
            if (favourites.Search != null && favourites.Search.Count > 0)
            {
                validationResult = validator.Validate(favourites.Search);

                if (!validationResult.IsValid) { throw new FrameworkException("Search favourites are invalid"); }
            }

            // Authorisation is checked independently of Search, so either list may be empty while
            // the other is validated. Both must pass before anything is saved.
            if(favourites.Authorisation != null && favourites.Authorisation.Count > 0)
            {
                validationResult = validator.Validate(favourites.Authorisation);

                if (!validationResult.IsValid) { throw new FrameworkException("Authorisation favourites are invalid"); }
            }

            // The whole favourites object becomes the saved value, including any empty or null
            // lists.
            var request = new SaveModuleSettingRequest
            {
                Value = favourites,
                ModuleName = ModuleName,
                SettingName = "favourites"
            };
            _moduleSettingService.SaveSettingForCurrentUser(request);
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _moduleSettingService?.Dispose();
        }
    }
}
