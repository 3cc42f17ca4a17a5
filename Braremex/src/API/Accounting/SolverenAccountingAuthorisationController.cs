/*
 * Handles acceptance and rejection of accounting documents under the Accounting/Authorisation
 * prefix. Each posted AuthorisationRequest goes to an injected IAuthorisationService, and its
 * DocumentAuthorisationResult is returned as is. The constructor rejects a null service and sets
 * its mode before any action runs, and Dispose releases the service.
 */
using System;
using System.Web.Http;
using Braremex.Domain;
using Braremex.Domain.Requests;
using Braremex.Application.Common.Accounting;

namespace Braremex.API.Accounting
{
    [RoutePrefix("Accounting/Authorisation")]
    public class SolverenAccountingAuthorisationController : ApiController
    {
        #region Services

        private readonly IAuthorisationService _authorisationService;

        #endregion

        #region Constructor and Destructor

        public SolverenAccountingAuthorisationController(IAuthorisationService authorisationService)
        {
            _authorisationService = authorisationService ?? throw new ArgumentNullException(nameof(authorisationService));
            // The userfield controllers use Export mode, but this one switches the service into
            // DEVOPS_MODE, and every action of the instance runs under it.
            _authorisationService.ChangeApplicationMode(Domain.Common.ApplicationModes.DEVOPS_MODE);
        }

        #endregion

        #region Methods

        #region HttpPost

        [HttpPost, Route("AcceptDocument")]
        public DocumentAuthorisationResult AcceptAccountingDocument(AuthorisationRequest request)
        {
            return _authorisationService.AcceptAccountingDocument(request);
        }

        /// <summary>
        /// This takes the same request type and returns the same result type as AcceptDocument;
        /// only the service method called differs.
        /// </summary>
        [HttpPost, Route("RejectDocument")]
        public DocumentAuthorisationResult RejectAccountingDocument(AuthorisationRequest request)
        {
            return _authorisationService.RejectAccountingDocument(request);
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Override implemented to provide abilityto dispose of concrete instance of a service 
        /// when this is disposed (if API is self-hosted then IoC has no control over this type)
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The service is released only on a managed dispose, and base.Dispose runs either way.
            if (disposing)
            {
                _authorisationService?.Dispose();
            }

            base.Dispose(disposing);
        }


        #endregion
    }
}
