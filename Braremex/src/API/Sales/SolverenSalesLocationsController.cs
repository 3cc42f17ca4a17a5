using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales locations
    /// </summary>
    [RoutePrefix("Sales/Locations")]
    public class SolverenSalesLocationsController : ApiController
    {
        /// <summary>
        /// The controller owns this service. It is set once in the constructor and disposed with
        /// the controller.
        /// </summary>
        private readonly ISalesLocationService _salesLocationService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="salesLocationService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesLocationsController(ISalesLocationService salesLocationService)
        {
            // Construction fails when the resolver supplies no service, so the actions can assume
            // the field is set.
            _salesLocationService = salesLocationService ?? throw new ArgumentNullException(nameof(salesLocationService));
            // The service is switched to JSON mode before any action runs, on every new controller
            // instance.
            _salesLocationService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// Gets the location contact
        /// </summary>
        /// <param name="locationCode"></param>
        /// <param name="contactCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Contact/{locationCode=}/{contactCode=}")]
        public LocationContact LocationContact(string locationCode, string contactCode)
        {
            // Both route segments are optional. A missing contact code reaches the service as an
            // empty or null value and is not rejected here.
            return _salesLocationService.LocationContact(locationCode, contactCode);
        }

        /// <summary>
        /// gets the location from the account
        /// </summary>
        /// <param name="ledgerCode"></param>
        /// <param name="accountCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("FromAccount/{ledgerCode=}/{accountCode=}")]
        public string LocationFromAccount(string ledgerCode, string accountCode)
        {
            // The location code comes back as a plain string. An empty default segment for the
            // ledger or account is passed through unchecked.
            return _salesLocationService.LocationFromAccount(ledgerCode, accountCode);
        }

        /// <summary>
        /// Returns all sales locations
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<SalesLocation> LoadAll()
        {
            return _salesLocationService.LoadAll();
        }

        /// <summary>
        /// Returns all sales locations, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<SalesLocation> LoadAll(LoadOptions options)
        {
            // This POST shares the "LoadAll" route with the GET above and differs only by verb and
            // by the options in the body.
            return _salesLocationService.LoadAll(options);
        }

        /// <summary>
        /// Returns all sales location headers
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders()
        {
            return _salesLocationService.LoadHeaders();
        }

        /// <summary>
        /// Returns all sales location headers, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            return _salesLocationService.LoadHeaders(options);
        }

        /// <summary>
        /// Loads a sales location by code
        /// </summary>
        /// <param name="locationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadByCode/{locationCode=}")]
        public SalesLocation Load(string locationCode)
        {
            return _salesLocationService.Load(locationCode);
        }

        /// <summary>
        /// adds a sales location
        /// </summary>
        /// <param name="salesLocation"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Add")]
        public async Task<SalesLocation> Add(SalesLocation salesLocation)
        {
            return await _salesLocationService.Add(salesLocation);
        }

        /// <summary>
        /// updates a sales location
        /// </summary>
        /// <param name="salesLocation"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Update")]
        public async Task<SalesLocation> Update(SalesLocation salesLocation)
        {
            return await _salesLocationService.Update(salesLocation);
        }

        /// <summary>
        /// deletes a sales location
        /// </summary>
        /// <param name="locationCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Delete/{locationCode=}")]
        public void Delete(string locationCode)
        {
            // Deletion is bound to GET, so anything that follows or prefetches this URL can delete
            // a location. The empty response is a 204.
            _salesLocationService.Delete(locationCode);
        }

        /// <summary>
        /// validates a sales location
        /// </summary>
        /// <param name="salesLocation"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(SalesLocation salesLocation)
        {
            // Validate only reports on the location and does not save it. Add and Update do not
            // call it first.
            return await _salesLocationService.Validate(salesLocation);
        }

        /// <summary>
        /// Searches sales locations based on the request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Search")]
        public List<GenericHeader> Search(SearchRequest request)
        {
            return _salesLocationService.Search(request);
        }

        #region Disposable Support

        /// <summary>
        /// called to dispose objects
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The service is disposed only when disposing is true. The null-conditional call
                // covers a field that was never set.
                _salesLocationService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
