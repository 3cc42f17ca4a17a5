using System;
using System.Collections.Generic;
using Braremex.Module.Purchasing.Application.Common;

using System.Web.Http;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    /// <summary>
    /// This controller is designed to return the available document types that can be accessed by the current user
    /// </summary>
    [RoutePrefix("DocumentAccess")]
    public class DocumentAccessController : ApiController
    {
        private readonly IDocumentAccessService _documentAccessService;

        public DocumentAccessController(IDocumentAccessService documentAccessService)
        {
            _documentAccessService = documentAccessService ?? throw new ArgumentNullException(nameof(documentAccessService));
        }

        [Route("Available")]
        [HttpGet]
        public List<DocumentAccess> DocumentAccess()
        {
            return _documentAccessService.AvailableDocumentTypes();
        }

        /// <summary>
        /// Checks a document to see if any of its detail lines have been forwarded
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns></returns>
        [Route("CheckForwardedStatus/{documentId}")]
        [HttpGet]
        public List<int> CheckForwardedStatus(int documentId)
        {
            return _documentAccessService.CheckDetailLineProgression(documentId);
        }

        /// <summary>
        /// Unlike the other controllers, this dispose calls the service without a null check, so a
        /// null service here would throw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _documentAccessService.Dispose();
        }
    }
}
