/*
 * Exposes a POST endpoint at PurchaseDocument/Copy. It hands a posted purchasing document to the
 * injected document service and returns that service's copy response unchanged. The controller
 * does not override Dispose, so nothing here releases the service.
 */
using System;
using System.Web.Http;
using Braremex.Domain.Accounting;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("PurchaseDocument")]
    public class DocumentController : ApiController
    {
        private readonly IDocumentService _documentService;

        public DocumentController(IDocumentService documentService)
        {
            // A null service fails at construction rather than on the first request.
            _documentService = documentService ?? throw new ArgumentNullException(nameof(documentService));
        }

        /// <summary>
        /// A null document throws before the service is reached.
        /// </summary>
        [HttpPost]
        [Route("Copy")]
        public CopyDocumentResponse Copy(PurchasingDocument document)
        {
            if(document == null){ throw new ArgumentNullException(nameof(document));}

            return _documentService.CopyDocument(document);
        }

    }
}
