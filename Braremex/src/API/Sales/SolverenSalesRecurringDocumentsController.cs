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
    /// API for the sales recurring documents
    /// </summary>
    [RoutePrefix("Sales/RecurringDocuments")]
    public class SolverenSalesRecurringDocumentsController : ApiController
    {
        /// <summary>
        /// This controller exposes read and validate actions only. There is no add, update or
        /// delete for recurring documents.
        /// </summary>
        private readonly IRecurringDocumentService _recurringDocumentService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="recurringDocumentService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesRecurringDocumentsController(IRecurringDocumentService recurringDocumentService)
        {
            // A missing service fails at construction rather than inside an action.
            _recurringDocumentService = recurringDocumentService ?? throw new ArgumentNullException(nameof(recurringDocumentService));
            // JSON mode is set per controller instance, before any action uses the service.
            _recurringDocumentService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// Returns all recurring documents
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<RecurringDocument> LoadAll()
        {
            return _recurringDocumentService.LoadAll();
        }

        /// <summary>
        /// Returns all recurring documents, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<RecurringDocument> LoadAll(LoadOptions options)
        {
            // This POST shares its route with the GET LoadAll and is told apart by verb. An absent
            // body gives null options.
            return _recurringDocumentService.LoadAll(options);
        }

        /// <summary>
        /// Loads a recurring document by code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public RecurringDocument Load(string code)
        {
            // The empty default on the code segment lets a bare "LoadByCode" request reach the
            // service with no code.
            return _recurringDocumentService.Load(code);
        }

        /// <summary>
        /// validates a sales recurring document
        /// </summary>
        /// <param name="recurringDocument"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Validate")]
        public async Task<ValidationResult> Validate(RecurringDocument recurringDocument)
        {
            // The service's validation result is awaited and returned to the caller unchanged.
            return await _recurringDocumentService.Validate(recurringDocument);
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
                _recurringDocumentService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
