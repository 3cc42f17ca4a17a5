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

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales stock types
    /// </summary>
    [RoutePrefix("Sales/StockTypes")]
    public class SolverenSalesStockTypesController : ApiController
    {
        /// <summary>
        /// The stock type service is owned by this controller and disposed with it.
        /// </summary>
        private readonly IStockTypeService _stockTypeService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="stockTypeService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesStockTypesController(IStockTypeService stockTypeService)
        {
            // Construction fails when no service is supplied.
            _stockTypeService = stockTypeService ?? throw new ArgumentNullException(nameof(stockTypeService));
            // JSON mode is set before any action runs, once per controller instance.
            _stockTypeService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// Loads a stock type by id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadById/{id:int=}")]
        public StockType Load(int id)
        {
            // The ":int" constraint means only numeric segments match this route. Because of the
            // empty default, a bare "LoadById" binds id to 0 and passes 0 to the service.
            return _stockTypeService.Load(id);
        }

        /// <summary>
        /// Loads a stock type by code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public StockType Load(string code)
        {
            // Two Load overloads are kept apart by route prefix, "LoadById" versus "LoadByCode",
            // not by parameter type alone.
            return _stockTypeService.Load(code);
        }

        /// <summary>
        /// returns the stock type quantity per batch
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ItemsPerBatch/{stockTypeCode=}")]
        public decimal ItemsPerBatch(string stockTypeCode)
        {
            // The batch quantity is a decimal, so fractional values are preserved.
            return _stockTypeService.ItemsPerBatch(stockTypeCode);
        }

        /// <summary>
        /// checks if a stock type code exists
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("CodeExists/{stockTypeCode=}")]
        public bool StockTypeExists(string stockTypeCode)
        {
            // The empty default lets a request with no code reach the service, and the service
            // decides what to return for it.
            return _stockTypeService.StockTypeExists(stockTypeCode);
        }

        /// <summary>
        /// returns the stock type default unit of measure
        /// </summary>
        /// <param name="stockTypeCode"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("Unit/{stockTypeCode=}")]
        public string Unit(string stockTypeCode)
        {
            return _stockTypeService.Unit(stockTypeCode);
        }

        /// <summary>
        /// Returns all sales stock types
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<StockType> LoadAll()
        {
            return _stockTypeService.LoadAll();
        }

        /// <summary>
        /// Returns all sales stock types, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<StockType> LoadAll(LoadOptions options)
        {
            // This POST shares "LoadAll" with the GET and is told apart by verb. Null options pass
            // through when the body is empty.
            return _stockTypeService.LoadAll(options);
        }

        /// <summary>
        /// Returns all sales stock type headers
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadHeaders")]
        public List<StockTypeHeader> LoadHeaders()
        {
            return _stockTypeService.LoadHeaders();
        }

        /// <summary>
        /// Returns all sales stock type headers, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadHeaders")]
        public List<StockTypeHeader> LoadHeaders(LoadOptions options)
        {
            return _stockTypeService.LoadHeaders(options);
        }

        /// <summary>
        /// Searches sales stock types based on the request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Search")]
        public List<StockTypeHeader> Search(SearchRequest request)
        {
            // The search returns StockTypeHeader rows.
            return _stockTypeService.Search(request);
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
                // The service is released with the controller, and only on explicit dispose.
                _stockTypeService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
