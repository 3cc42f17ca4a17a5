/*
 * Exposes purchase locations under Purchasing/Locations. It covers contact and account lookups,
 * full and header listings, listings filtered by progression, single loads, add, update, delete,
 * validation and search. The constructor switches the injected location service into
 * ApplicationModes.Sales before any action can run, and every action then forwards to that one
 * instance. Several paths are served twice: once by GET with no body and once by POST with options
 * in the body.
 */
using Braremex.Application.Common.Accounting;

using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace Braremex.API.Purchasing
{
    [RoutePrefix("Purchasing/Locations")]
    public class SolverenPurchasingLocationsController : ApiController
    {
        readonly IPurchaseLocationService _purchasingLocationService;

        public SolverenPurchasingLocationsController(IPurchaseLocationService purchasingLocationService)
        {
            _purchasingLocationService = purchasingLocationService ?? throw new ArgumentNullException("purchasingLocationService");
            // This is done in the constructor so the mode is already in place for every action
            // called on this controller instance.
            _purchasingLocationService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        /// <summary>
        /// The location code comes first in the path and the contact code second, in the same order
        /// the service takes them.
        /// </summary>
        [HttpGet, Route("Contact/{locationCode=}/{contactCode=}")]
        public LocationContact LocationContact(string locationCode, string contactCode)
        {
            return _purchasingLocationService.LocationContact(locationCode, contactCode);
        }

        [HttpGet, Route("FromAccount/{ledgerCode=}/{accountCode=}")]
        public string LocationFromAccount(string ledgerCode, string accountCode)
        {
            return _purchasingLocationService.LocationFromAccount(ledgerCode, accountCode);
        }

        /// <summary>
        /// GET and POST share the LoadAll path. Web API picks this overload for GET and the
        /// LoadOptions one for POST, binding the options from the request body.
        /// </summary>
        [HttpGet, Route("LoadAll")]
        public List<PurchaseLocation> LoadAll()
        {
            return _purchasingLocationService.LoadAll();
        }

        [HttpPost, Route("LoadAll")]
        public List<PurchaseLocation> LoadAll(LoadOptions options)
        {
            return _purchasingLocationService.LoadAll(options);
        }

        /// <summary>
        /// These two actions reuse the C# name LoadAll but are routed as LoadAllWithProgression.
        /// The GET form reads the document type from the URL, and the POST form reads a
        /// ProgressionLoadOptions body.
        /// </summary>
        [HttpGet, Route("LoadAllWithProgression/{documentType=}")]
        public List<PurchaseLocation> LoadAll(string documentType)
        {
            return _purchasingLocationService.LoadAllWithProgression(documentType);
        }

        [HttpPost, Route("LoadAllWithProgression")]
        public List<PurchaseLocation> LoadAll(ProgressionLoadOptions options)
        {
            return _purchasingLocationService.LoadAllWithProgression(options);
        }

        /// <summary>
        /// Returns GenericHeader rows rather than full locations. Like LoadAll, it has a plain GET
        /// form and a POST form with options.
        /// </summary>
        [HttpGet, Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders()
        {
            return _purchasingLocationService.LoadHeaders();
        }

        [HttpPost, Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            return _purchasingLocationService.LoadHeaders(options);
        }

        [HttpGet, Route("LoadByCode/{locationCode=}")]
        public PurchaseLocation Load(string locationCode)
        {
            return _purchasingLocationService.Load(locationCode);
        }

        /// <summary>
        /// Add, Update and Validate each await the service task and return its result as given.
        /// </summary>
        [HttpPost, Route("Add")]
        public async Task<PurchaseLocation> Add(PurchaseLocation purchaseLocation)
        {
            return await _purchasingLocationService.Add(purchaseLocation);
        } 
        
        [HttpPost, Route("Update")]
        public async Task<PurchaseLocation> Update(PurchaseLocation purchaseLocation)
        {
            return await _purchasingLocationService.Update(purchaseLocation);
        }

        /// <summary>
        /// Deletion is a GET with the location code in the URL. The void action returns no body.
        /// </summary>
        [HttpGet, Route("Delete/{locationCode=}")]
        public void Delete(string locationCode)
        {
            _purchasingLocationService.Delete(locationCode);
        }

        [HttpPost, Route("Validate")]
        public async Task<ValidationResult> Validate(PurchaseLocation purchaseLocation)
        {
            return await _purchasingLocationService.Validate(purchaseLocation);
        }

        /// <summary>
        /// Search returns the same GenericHeader shape as LoadHeaders, filtered by the posted
        /// SearchRequest.
        /// </summary>
        [HttpPost, Route("Search")]
        public List<GenericHeader> Search(SearchRequest request)
        {
            return _purchasingLocationService.Search(request);
        }


        /// <summary>
        /// Releases the location service when the controller is disposed with disposing set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _purchasingLocationService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
