/*
 * Exposes two Invoice endpoints that forward to one injected invoice service. The POST checks an
 * invoice post request and returns the service's posted-invoice response. The GET hands a
 * purchasing document id and an accounting document id to the service's attachment carry-forward.
 * Both actions await the service, and the service is disposed with the controller.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("Invoice")]
    public class InvoiceController : ApiController
    {
        private readonly IInvoiceService _invoiceService;

        public InvoiceController(IInvoiceService invoiceService)
        {
            // Rejecting a null service here lets both actions call it without further checks.
            if(invoiceService == null){ throw new ArgumentNullException(nameof(invoiceService));}
            _invoiceService = invoiceService;
        }

        /// <summary>
        /// Both the request and its Document must be present before posting.
        /// </summary>
        [Route("PostInvoice")]

        [HttpPost]
        public async Task<PostedInvoiceResponse> PostInvoice(InvoicePostRequest request)
        {
            if(request==null){ throw new ArgumentNullException(nameof(request));}
            if(request.Document==null){ throw new ArgumentNullException(nameof(request.Document));}

            return await _invoiceService.PostInvoice(request);
        }

        /// <summary>
        /// A GET that completes with no body; both ids must be ints to match the route.
        /// </summary>
        [HttpGet]
        [Route("CarryForwardAttachments/{purchasingDocumentId:int}/{accountingDocumentId:int}")]
        public async Task CarryForwardAttachments(int purchasingDocumentId, int accountingDocumentId)
        {
            await _invoiceService.CarryForwardAttachments(purchasingDocumentId,accountingDocumentId);
        }


        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first, then the service's; the constructor already rules out a
            // null field.
            base.Dispose(disposing);

            _invoiceService?.Dispose();
        }
    }
}
