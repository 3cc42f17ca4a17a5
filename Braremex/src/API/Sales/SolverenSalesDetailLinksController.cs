/*
 * Routes sales detail-link work under Sales/DetailLinks to the sales document service, which is
 * put into sales mode on construction. Links are added one at a time or as a list. The outstanding
 * quantity or value of a detail line can be read either by detail id or by reference number. Every
 * call is a direct pass-through, and the service is disposed with the controller.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Sales
{
    [RoutePrefix("Sales/DetailLinks")]
    public class SolverenSalesDetailLinksController : ApiController
    {
        private readonly ISalesDocumentService _salesDocumentService;

        public SolverenSalesDetailLinksController(ISalesDocumentService salesDocumentService)
        {
            _salesDocumentService = salesDocumentService ?? throw new ArgumentNullException(nameof(salesDocumentService));
            _salesDocumentService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        [HttpPost]
        [Route("Add")]
        public void Add(SalesDetailLink detailLink)
        {
            _salesDocumentService.AddDetailLink(detailLink);
        }

        /// <summary>
        /// Both Add overloads take their argument from the POST body, so the distinct routes Add
        /// and BulkAdd, not the parameter types, decide which one runs.
        /// </summary>
        [HttpPost]
        [Route("BulkAdd")]
        public void Add(List<SalesDetailLink> detailLinks)
        {
            _salesDocumentService.AddDetailLinks(detailLinks);
        }

        [HttpGet]
        [Route("OutstandingQtyById/{detailId:int=}")]
        public decimal OutstandingQuantityByDetailId(int detailId)
        {
            return _salesDocumentService.OutstandingQuantityByDetailId(detailId);
        }

        /// <summary>
        /// Same kind of lookup as the id-based routes but keyed by reference number; the int
        /// constraint keeps non-numeric segments from matching.
        /// </summary>
        [HttpGet]
        [Route("OutstandingQtyByRef/{referenceNumber:int=}")]
        public decimal OutstandingQuantityByReference(int referenceNumber)
        {
            return _salesDocumentService.OutstandingQuantityByReference(referenceNumber);
        }

        [HttpGet]
        [Route("OutstandingValueById/{detailId:int=}")]
        public decimal OutstandingValueByDetailId(int detailId)
        {
            return _salesDocumentService.OutstandingValueByDetailId(detailId);
        }

        [HttpGet]
        [Route("OutstandingValueByRef/{referenceNumber:int=}")]
        public decimal OutstandingValueByReference(int referenceNumber)
        {
            return _salesDocumentService.OutstandingValueByReference(referenceNumber);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _salesDocumentService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
