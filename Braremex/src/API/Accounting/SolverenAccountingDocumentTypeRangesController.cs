/*
 * Serves document type ranges under Accounting/DocumentTypeRanges. A GET lists the ranges of one
 * document type, and POST actions delete, add or update a range sent in the request body. Every
 * action forwards to IDocumentTypeRangeService, which the constructor switches to API mode and
 * Dispose releases.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain.Headers;
using System.Collections.Generic;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/DocumentTypeRanges")]
    public class SolverenAccountingDocumentTypeRangesController : ApiController
    {
        private readonly IDocumentTypeRangeService _documentTypeRangeService;

        public SolverenAccountingDocumentTypeRangesController(IDocumentTypeRangeService documentTypeRangeService)
        {
            // Construction fails fast with ArgumentNullException on a missing service; the mode
            // change follows, so it runs on the stored instance.
            _documentTypeRangeService = documentTypeRangeService ?? throw new ArgumentNullException(nameof(documentTypeRangeService));
            _documentTypeRangeService.ChangeApplicationMode(ApplicationModes.API);
        }

        [HttpGet]
        [Route("LoadAllForDocumentType/{documentType=}")]
        public List<DocumentTypeRange> LoadAllForDocumentType(string documentType)
        {
            return _documentTypeRangeService.LoadAllForDocumentType(documentType);
        }

        [HttpPost]
        [Route("Delete")]
        public void Delete(DocumentTypeRange documentTypeRange)
        {
            _documentTypeRangeService.Delete(documentTypeRange);
        }

        /// <summary>
        /// Add and Update await the service task, so any exception it faults with surfaces from
        /// this action. The returned range is whatever the service hands back.
        /// </summary>
        [HttpPost]
        [Route("Add")]
        public async Task<DocumentTypeRange> Add(DocumentTypeRange documentTypeRange)
        {
            return await _documentTypeRangeService.Add(documentTypeRange);
        }

        [HttpPost]
        [Route("Update")]
        public async Task<DocumentTypeRange> Update(DocumentTypeRange documentTypeRange)
        {
            return await _documentTypeRangeService.Update(documentTypeRange);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _documentTypeRangeService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
