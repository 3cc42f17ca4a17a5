/*
 * Publishes purchasing events under Purchasing/Events. It reads events by document or by detail,
 * reads the user tied to a document, and adds a new event. Every action forwards to the one
 * injected event service, which the controller disposes when it is itself disposed.
 */
using Braremex.Application.Common.Accounting;

using Braremex.Domain.Accounting;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;

namespace Braremex.API.Purchasing
{
    [RoutePrefix("Purchasing/Events")]
    public class SolverenPurchasingEventsController : ApiController
    {
        readonly IPurchasingEventService _purchasingEventService;

        public SolverenPurchasingEventsController(IPurchasingEventService purchasingEventService)
        {
            _purchasingEventService = purchasingEventService ?? throw new ArgumentNullException("purchasingEventService");
        }

        [HttpGet, Route("Document/{documentId:int=}")]
        public List<PurchasingEvent> LoadAllForDocument(int documentId)
        {
            return _purchasingEventService.LoadAllForDocument(documentId);
        }

        [HttpGet, Route("Detail/{detailId:int=}")]
        public List<PurchasingEvent> LoadAllForDetail(int detailId)
        {
            return _purchasingEventService.LoadAllForDetail(detailId);
        }

        /// <summary>
        /// Shares the Document/{documentId} stem with LoadAllForDocument but adds a trailing User
        /// segment, so the two routes stay distinct.
        /// </summary>
        [HttpGet, Route("Document/{documentId:int=}/User")]
        public string LoadUser(int documentId)
        {
            return _purchasingEventService.LoadUserForDocument(documentId);
        }

        [HttpPost, Route("Add")]
        public async Task<PurchasingEvent> Add(PurchasingEvent purchasingEvent)
        {
            return await _purchasingEventService.Add(purchasingEvent);
        }

        /// <summary>
        /// When disposing is true, the event service is released along with the controller.
        /// Otherwise only the base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _purchasingEventService?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
