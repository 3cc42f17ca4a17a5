/*
 * Exposes two GET routes under AccountingDocumentDisplay that forward to an injected accounting
 * document display service. One loads an accounting document by type and number, and the other
 * maps an invoice id to a linked accounting document id.
 */
using System;
using System.Web.Http;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("AccountingDocumentDisplay")]
    public class PurchasingAccountingDocumentDisplayController : ApiController
    {
        private readonly IAccountingDocumentDisplayService _accountingDocumentDisplayService;

        public PurchasingAccountingDocumentDisplayController(IAccountingDocumentDisplayService displayService)
        {
            if (displayService== null){ throw new ArgumentNullException(nameof(displayService));}
            _accountingDocumentDisplayService = displayService;

        }

        [Route("Load/{documentType}/{documentNumber}")]
        [HttpGet]
        public AccountingDocumentResponse Calculate(string documentType, int documentNumber)
        {
            // Routing uses the Route attribute, so clients reach this action at
            // Load/{documentType}/{documentNumber} whatever its method name.
            return _accountingDocumentDisplayService.LoadAccountingDocument(documentType, documentNumber);
        }

        [Route("LoadReferenceId/{invoiceId}")]
        [HttpGet]
        public int LoadReferenceId(int invoiceId)
        {
            return _accountingDocumentDisplayService.LoadLinkedAccountingDocumentId(invoiceId);
        }

        protected override void Dispose(bool disposing)
        {
            _accountingDocumentDisplayService?.Dispose();
        }
    }
}
