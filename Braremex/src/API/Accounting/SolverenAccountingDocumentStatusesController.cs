/*
 * Exposes document statuses over HTTP as read-only endpoints under Accounting/DocumentStatuses.
 * Each action passes its arguments straight to the injected IDocumentStatusService and returns its
 * result unchanged. The constructor puts the service into API mode before any action can run, and
 * Dispose releases the service along with the controller.
 */
using System;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using System.Collections.Generic;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/DocumentStatuses")]
    public class SolverenAccountingDocumentStatusesController : ApiController
    {
        private readonly IDocumentStatusService _documentStatusService;

        public SolverenAccountingDocumentStatusesController(IDocumentStatusService documentStatusService)
        {
            // A null service fails construction at once rather than on the first request; the
            // field is set before ChangeApplicationMode is called through it.
            _documentStatusService = documentStatusService ?? throw new ArgumentNullException(nameof(documentStatusService));
            _documentStatusService.ChangeApplicationMode(ApplicationModes.API);
        }

        [HttpGet]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll()
        {
            return _documentStatusService.LoadAll();
        }

        [HttpPost]
        [Route("LoadAll")]
        public List<DocumentStatus> LoadAll(LoadOptions options)
        {
            return _documentStatusService.LoadAll(options);
        }

        [HttpGet]
        [Route("LoadByCode/{code=}")]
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

    }
}
