/*
 * Serves the rejection key list entries through one GET route, RejectionKeyListKeys/LoadAll, by
 * forwarding to an injected rejection key list service that is disposed with the controller. The
 * entries are the same KeyListKeyHeader type that QuickAuthorisationController accepts as a
 * rejection reason.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Domain.Headers;
using Braremex.Module.Purchasing.Application.Common;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("RejectionKeyListKeys")]
    public class RejectionKeyListController : ApiController
    {
        private readonly IRejectionKeyListService _rejectionKeyListService;

        public RejectionKeyListController(IRejectionKeyListService rejectionKeyListService)
        {
            if (rejectionKeyListService == null) { throw new ArgumentNullException(nameof(rejectionKeyListService)); }
            _rejectionKeyListService = rejectionKeyListService;
        }

        [HttpGet]
        [Route("LoadAll")]
        public List<KeyListKeyHeader> LoadAll()
        {
            return _rejectionKeyListService.LoadRejectionKeyListKeys();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _rejectionKeyListService?.Dispose();
        }
    }
}
