/*
 * Reads purchasing document statuses under Purchasing/DocumentStatuses: all of them, a filtered
 * set, or one status by code. The constructor checks that the status service is present and
 * switches it into purchase-system mode. Each action then passes its input to that service and
 * returns the result.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Application.Common.Generics;
    using Domain.Accounting;
    using System;
    using System.Collections.Generic;
    using System.Web.Http;
    using Domain;

    /// <summary>
    /// Provides methods for manipulating SolverenPurchasingDocumentStatuses
    /// </summary>
    [RoutePrefix("Purchasing/DocumentStatuses")]
    public class SolverenPurchasingDocumentStatusesController : ApiController
    {
        #region [Service Declarations]

        private readonly IDocumentStatusService _documentStatusService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingDocumentStatusesController(IDocumentStatusService documentStatusService)
        {
            _documentStatusService = documentStatusService ?? throw new ArgumentNullException(nameof(documentStatusService));
            _documentStatusService.ChangeApplicationMode(Domain.Common.ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]

        [HttpGet]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll()
        {
            return _documentStatusService.LoadAll();
        }

        /// <summary>
        /// This action shares the LoadAll route with the GET action, and the HTTP verb picks which
        /// overload runs. This one reads LoadOptions from the request body and uses them to shape
        /// the list.
        /// </summary>
        [HttpPost]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll(LoadOptions options)
        {
            return _documentStatusService.LoadAll(options);
        }

        /// <summary>
        /// Unlike the code routes in the other controllers, the code segment here has no default
        /// value, so this route only matches when a code is given.
        /// </summary>
        [HttpGet]
        [Route("LoadByCode/{code}")]
        public DocumentStatus Load(string code)
        {
            return _documentStatusService.Load(code);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _documentStatusService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
