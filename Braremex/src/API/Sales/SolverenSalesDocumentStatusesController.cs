using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Application.Common.Generics;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Sales
{
    /// <summary>
    /// API for the sales document statuses
    /// </summary>
    [RoutePrefix("Sales/DocumentStatuses")]
    public class SolverenSalesDocumentStatusesController : ApiController
    {
        /// <summary>
        /// The file name differs from the class name. The RoutePrefix "Sales/DocumentStatuses"
        /// fixes the public paths.
        /// </summary>
        private readonly IDocumentStatusService _documentStatusService;

        /// <summary>
        /// parameterized constructor
        /// </summary>
        /// <param name="documentStatusService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public SolverenSalesDocumentStatusesController(IDocumentStatusService documentStatusService)
        {
            // A null service throws at construction.
            _documentStatusService = documentStatusService ?? throw new ArgumentNullException(nameof(documentStatusService));
            // JSON mode is set per controller instance, before any action runs.
            _documentStatusService.ChangeApplicationMode(ApplicationModes.Json);
        }

        /// <summary>
        /// Returns all sales document statuses
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll()
        {
            return _documentStatusService.LoadAll();
        }

        /// <summary>
        /// Returns all sales document statuses, with load options
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll(LoadOptions options)
        {
            // The POST variant shares the route with the GET and carries LoadOptions in the body,
            // which is null when no body is sent.
            return _documentStatusService.LoadAll(options);
        }

        /// <summary>
        /// Loads a sales document status by code
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public DocumentStatus Load(string code)
        {
            // An empty default segment reaches the service as an empty or null code.
            return _documentStatusService.Load(code);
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
                _documentStatusService?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
