/*
 * Loads, saves and deletes purchasing drafts through an injected draft service. The document type
 * is taken from the route for load and delete and comes inside the POSTed body for save.
 */
using System;
using System.Web.Http;
using Braremex.Module.Purchasing.Application.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("Drafts")]
    public class DraftController : ApiController
    {
        private readonly IDraftService _draftService;

        public DraftController(IDraftService draftService)
        {
            if(draftService == null){ throw new ArgumentNullException(nameof(draftService));}

            _draftService = draftService;
        }


        [HttpGet]
        [Route("Load/{documentType}")]
        public PurchasingDraft Load( string documentType)
        {
            // An empty documentType is rejected as well as a null one, both with
            // ArgumentNullException.
            if(string.IsNullOrEmpty(documentType)){ throw new ArgumentNullException(nameof(documentType));}

            return _draftService.Load(documentType);
        }

        [HttpPost]
        [Route("Save")]
        public void Save(PurchasingDraft purchasingDraft)
        {
            if(purchasingDraft == null){ throw new ArgumentNullException(nameof(purchasingDraft));}

            _draftService.Save(purchasingDraft);
        }

        [HttpGet]
        [Route("Delete/{documentType}")]
        public void Delete(string documentType)
        {
            // Delete is mapped to GET and forwards documentType to the service as received.
            _draftService.Delete(documentType);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _draftService?.Dispose();
        }
    }
}
