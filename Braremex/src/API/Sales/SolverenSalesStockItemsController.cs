using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;
using MELRETIX.DependencyResolver.WebApi;
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales stock items
    /// </summary>
    [RoutePrefix("Sales/StockItems")]
    public class SolverenSalesStockItemsController : ApiController
    {
        /// <summary>
        /// The controller owns the stock item service and disposes it with itself.
        /// </summary>
        private readonly ISalesStockItemService _salesStockItemService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="salesStockItemService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesStockItemsController(ISalesStockItemService salesStockItemService)
        {
            // A null service from the resolver throws here, so no action needs its own null guard.
            _salesStockItemService = salesStockItemService ?? throw new ArgumentNullException(nameof(salesStockItemService));
            // JSON mode must be set before the actions run. It is applied once per controller
            // instance.
            _salesStockItemService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// Loads a sales stock item by stock type code and stock item code
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="stockItemCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Load/{stockTypeCode=}/{stockItemCode=}")]
        public SalesStockItem Load(string stockTypeCode, string stockItemCode)
        {
            // Stock items are keyed by the stock type code together with the item code. Both
            // segments are optional, and an omitted one reaches the service as an empty or null
            // value.
            return _salesStockItemService.Load(stockTypeCode, stockItemCode);
        }
        
        /// <summary>
        /// checks if a stock item exists
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="stockItemCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Exists/{stockTypeCode=}/{stockItemCode=}")]
        public bool DoesStockItemExist(string stockTypeCode, string stockItemCode)
        {
            // The action name differs from the service method it wraps. The route segment "Exists"
            // is what clients call.
            return _salesStockItemService.StockItemExists(stockTypeCode, stockItemCode);
        }
        
        /// <summary>
        /// returns the stock item from stock type
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("FromType/{stockTypeCode=}")]
        public string StockItemFromType(string stockTypeCode)
        {
            // This route and "FromTypeForSupplier" are kept apart by their prefixes, so their
            // different segment counts do not clash.
            return _salesStockItemService.StockItemFromType(stockTypeCode);
        }

        /// <summary>
        /// returns the stock item from type for the given supplier
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="ledgerCode"></param>
        /// <param name="accountCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("FromTypeForSupplier/{stockTypeCode=}/{ledgerCode=}/{accountCode=}")]
        public string StockItemFromTypeForSupplier(string stockTypeCode, string ledgerCode, string accountCode)
        {
            // This uses the three-argument overload of StockItemFromType. The ledger and account
            // codes narrow the lookup to one supplier account.
            return _salesStockItemService.StockItemFromType(stockTypeCode, ledgerCode, accountCode);
        }
        
        /// <summary>
        /// returns the qty per batch for the given stock item
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="stockItemCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ItemsPerBatch/{stockTypeCode=}/{stockItemCode=}")]
        public decimal ItemsPerBatch(string stockTypeCode, string stockItemCode)
        {
            // The quantity is returned as a decimal, so fractional batch sizes survive the JSON
            // round trip.
            return _salesStockItemService.ItemsPerBatch(stockTypeCode, stockItemCode);
        }
        
        /// <summary>
        /// returns the unit from the stock item and stock type
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="stockItemCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Unit/{stockTypeCode=}/{stockItemCode=}")]
        public string Unit(string stockTypeCode, string stockItemCode)
        {
            return _salesStockItemService.Unit(stockTypeCode, stockItemCode);
        }
        
        /// <summary>
        /// Returns all sales stock items
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<SalesStockItem> LoadAll()
        {
            return _salesStockItemService.LoadAll();
        }

        /// <summary>
        /// Returns all sales stock items, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<SalesStockItem> LoadAll(LoadOptions options)
        {
            return _salesStockItemService.LoadAll(options);
        }
        
        /// <summary>
        /// Returns all sales stock item headers
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadHeaders")]
        public List<StockItemHeader> LoadHeaders()
        {
            return _salesStockItemService.LoadHeaders();
        }

        /// <summary>
        /// Returns all sales stock item headers, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadHeaders")]
        public List<StockItemHeader> LoadHeaders(LoadOptions options)
        {
            // A POST with no body binds options as null, and that null is passed through as is.
            return _salesStockItemService.LoadHeaders(options);
        }
        
        /// <summary>
        /// Searches sales stock items based on the request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Search")]
        public List<StockItemHeader> Search(SearchRequest request)
        {
            // The search returns StockItemHeader rows, not the GenericHeader rows used by the
            // other sales controllers.
            return _salesStockItemService.Search(request);
        }
        
        /// <summary>
        /// loads the default stock item nominal account for the stock item
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <param name="stockItemCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("DefaultAccount/{stockTypeCode=}/{stockItemCode=}")]
        public StockItemNominalAccount LoadNominalAccount(string stockTypeCode, string stockItemCode)
        {
            // The route says "DefaultAccount" while the action is named LoadNominalAccount.
            // Clients depend on the route, not the method name.
            return _salesStockItemService.LoadDefaultStockItemNominalAccount(stockTypeCode, stockItemCode);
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
                // The service is disposed only on explicit dispose, and the null-conditional call
                // tolerates an unset field.
                _salesStockItemService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
