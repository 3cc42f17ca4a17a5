/*
 * Exposes purchase stock items under Purchasing/StockItems. Most lookups are keyed by a stock type
 * code plus a stock item code. The routes cover existence checks, item-from-type lookups, batch
 * size, unit, listings, headers, search and the default nominal account. The constructor sets the
 * stock item service to ApplicationModes.Sales, so every later action runs in that mode, and each
 * action is a direct forward to that service.
 */
using Braremex.Application.Common.Accounting;

using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

using System;
using System.Collections.Generic;
using System.Web.Http;

namespace Braremex.API.Purchasing
{
    [RoutePrefix("Purchasing/StockItems")]
    public class SolverenPurchasingStockItemsController : ApiController
    {
        readonly IPurchaseStockItemService _purchaseStockItemService;

        public SolverenPurchasingStockItemsController(IPurchaseStockItemService purchaseStockItemService)
        {
            _purchaseStockItemService = purchaseStockItemService ?? throw new ArgumentNullException("purchaseStockItemService");
            // Runs right after the null check, before any action, so no request on this instance
            // sees another mode.
            _purchaseStockItemService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        /// <summary>
        /// The stock type code comes before the item code in every two-code route here.
        /// </summary>
        [HttpGet, Route("Load/{stockTypeCode=}/{stockItemCode=}")]
        public PurchaseStockItem Load(string stockTypeCode, string stockItemCode)
        {
            return _purchaseStockItemService.Load(stockTypeCode, stockItemCode);
        }


        /// <summary>
        /// Answers with a plain boolean from the service instead of loading the item.
        /// </summary>
        [HttpGet, Route("Exists/{stockTypeCode=}/{stockItemCode=}")]
        public bool DoesStockItemExist(string stockTypeCode, string stockItemCode)
        {
            return _purchaseStockItemService.StockItemExists(stockTypeCode, stockItemCode);
        }

        [HttpGet, Route("FromType/{stockTypeCode=}")]
        public string StockItemFromType(string stockTypeCode)
        {
            return _purchaseStockItemService.StockItemFromType(stockTypeCode);
        }

        /// <summary>
        /// Calls the three-argument overload of StockItemFromType, adding the supplier's ledger and
        /// account codes to the stock type code. FromType uses the one-argument form.
        /// </summary>
        [HttpGet, Route("FromTypeForSupplier/{stockTypeCode=}/{ledgerCode=}/{accountCode=}")]
        public string StockItemFromTypeForSupplier(string stockTypeCode, string ledgerCode, string accountCode)
        {
            return _purchaseStockItemService.StockItemFromType(stockTypeCode, ledgerCode, accountCode);
        }

        /// <summary>
        /// The decimal return allows a batch size that is not a whole number.
        /// </summary>
        [HttpGet, Route("ItemsPerBatch/{stockTypeCode=}/{stockItemCode=}")]
        public decimal ItemsPerBatch(string stockTypeCode, string stockItemCode)
        {
            return _purchaseStockItemService.ItemsPerBatch(stockTypeCode, stockItemCode);
        }

        [HttpGet, Route("Unit/{stockTypeCode=}/{stockItemCode=}")]
        public string Unit(string stockTypeCode, string stockItemCode)
        {
            return _purchaseStockItemService.Unit(stockTypeCode, stockItemCode);
        }

        /// <summary>
        /// GET returns the unfiltered list, and the POST overload on the same path applies
        /// LoadOptions taken from the body.
        /// </summary>
        [HttpGet, Route("LoadAll")]
        public List<PurchaseStockItem> LoadAll()
        {
            return _purchaseStockItemService.LoadAll();
        }

        [HttpPost, Route("LoadAll")]
        public List<PurchaseStockItem> LoadAll(LoadOptions options)
        {
            return _purchaseStockItemService.LoadAll(options);
        }

        /// <summary>
        /// Headers come back as StockItemHeader rows. Search, further down, returns the same type.
        /// </summary>
        [HttpGet, Route("LoadHeaders")]
        public List<StockItemHeader> LoadHeaders()
        {
            return _purchaseStockItemService.LoadHeaders();
        }

        [HttpPost, Route("LoadHeaders")]
        public List<StockItemHeader> LoadHeaders(LoadOptions options)
        {
            return _purchaseStockItemService.LoadHeaders(options);
        }


        [HttpPost, Route("Search")]
        public List<StockItemHeader> Search(SearchRequest request)
        {
            return _purchaseStockItemService.Search(request);
        }

        /// <summary>
        /// Exposed as DefaultAccount but backed by LoadDefaultStockItemNominalAccount. It returns a
        /// StockItemNominalAccount for the given type and item.
        /// </summary>
        [HttpGet, Route("DefaultAccount/{stockTypeCode=}/{stockItemCode=}")]
        public StockItemNominalAccount LoadNominalAccount(string stockTypeCode, string stockItemCode)
        {
            return _purchaseStockItemService.LoadDefaultStockItemNominalAccount(stockTypeCode, stockItemCode);
        }

        /// <summary>
        /// The service is disposed only on the disposing path, then the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _purchaseStockItemService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
