/*
 * Exposes stock types under Purchasing/StockTypes. It loads by numeric id or by code, gives batch
 * size, unit and existence for a code, and provides listings, headers, search and catalogue
 * removal. The constructor puts the stock type service into ApplicationModes.Sales before any
 * action runs. Every action forwards straight to that service.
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
    [RoutePrefix("Purchasing/StockTypes")]
    public class SolverenPurchasingStockTypesController : ApiController
    {
        readonly IStockTypeService _stockTypeService;

        public SolverenPurchasingStockTypesController(IStockTypeService stockTypeService)
        {
            _stockTypeService = stockTypeService ?? throw new ArgumentNullException("stockTypeService");
            // Set once per controller, so the mode holds for each call made through this instance.
            _stockTypeService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        /// <summary>
        /// The two Load overloads are told apart by route rather than by C# signature. LoadById
        /// needs an integer segment, and LoadByCode takes any string.
        /// </summary>
        [HttpGet, Route("LoadById/{id:int=}")]
        public StockType Load(int id)
        {
            return _stockTypeService.Load(id);
        }

        [HttpGet, Route("LoadByCode/{code=}")]
        public StockType Load(string code)
        {
            return _stockTypeService.Load(code);
        }

        /// <summary>
        /// Returns the batch size for a whole stock type, where the stock item controller's version
        /// also needs an item code.
        /// </summary>
        [HttpGet, Route("ItemsPerBatch/{stockTypeCode=}")]
        public decimal ItemsPerBatch(string stockTypeCode)
        {
            return _stockTypeService.ItemsPerBatch(stockTypeCode);
        }

        [HttpGet, Route("CodeExists/{stockTypeCode=}")]
        public bool StockTypeExists(string stockTypeCode)
        {
            return _stockTypeService.StockTypeExists(stockTypeCode);
        }

        [HttpGet, Route("Unit/{stockTypeCode=}")]
        public string Unit(string stockTypeCode)
        {
            return _stockTypeService.Unit(stockTypeCode);
        }

        [HttpGet, Route("LoadAll")]
        public List<StockType> LoadAll()
        {
            return _stockTypeService.LoadAll();
        }

        /// <summary>
        /// As with the other listings, GET loads everything and POST applies LoadOptions from the
        /// body.
        /// </summary>
        [HttpPost, Route("LoadAll")]
        public List<StockType> LoadAll(LoadOptions options)
        {
            return _stockTypeService.LoadAll(options);
        }

        [HttpGet, Route("LoadHeaders")]
        public List<StockTypeHeader> LoadHeaders()
        {
            return _stockTypeService.LoadHeaders();
        }

        [HttpPost, Route("LoadHeaders")]
        public List<StockTypeHeader> LoadHeaders(LoadOptions options)
        {
            return _stockTypeService.LoadHeaders(options);
        }

        [HttpPost, Route("Search")]
        public List<StockTypeHeader> Search(SearchRequest request)
        {
            return _stockTypeService.Search(request);
        }

        /// <summary>
        /// This route has no default for stockTypeCode, unlike the others, so the segment must be
        /// present for the route to match. The void action returns no body.
        /// </summary>
        [HttpGet, Route("RemoveCatalogue/{stockTypeCode}")]
        public void RemoveCatalogue(string stockTypeCode)
        {
            _stockTypeService.RemoveCatalogue(stockTypeCode);
        }

        /// <summary>
        /// Releases the stock type service when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stockTypeService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
