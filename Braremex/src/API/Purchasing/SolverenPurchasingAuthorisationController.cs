namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Domain.Requests;
    using Domain;
    using System;
    using System.Web.Http;

    /// <summary>
    /// Provides methods for authorisation
    /// </summary>
    [RoutePrefix("Purchasing/Authorisation")]
    public class SolverenPurchasingAuthorisationController : ApiController
    {
        #region [Service Declarations]

        private readonly IAuthorisationService _authorisationService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingAuthorisationController(IAuthorisationService authorisationService)
        {
            // A missing service fails construction here rather than as a null reference inside the
            // first request.
            _authorisationService = authorisationService ?? throw new ArgumentNullException(nameof(authorisationService));
            // Switch the service to purchasing mode before any action runs; every action below
            // depends on this mode being set first.
            _authorisationService.ChangeApplicationMode(Domain.Common.ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]

        /// <summary>
        /// Method for accepting all the lines of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("AcceptDetail")]
        public DocumentAuthorisationResult AcceptPurchasingDetail(AuthorisationRequest request)
        {
            // Each action forwards the request unchanged, so any checks and the contents of the
            // result are decided by the service.
            return _authorisationService.AcceptPurchasingDetail(request);
        }

        /// <summary>
        /// Method for accepting all data of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("AcceptDocument")]
        public DocumentAuthorisationResult AcceptPurchasingDocument(AuthorisationRequest request)
        {
            return _authorisationService.AcceptPurchasingDocument(request);
        }

        /// <summary>
        /// Method for rejecting all the lines of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("RejectDetail")]
        public DocumentAuthorisationResult RejectPurchasingDetail(AuthorisationRequest request)
        {
            return _authorisationService.RejectPurchasingDetail(request);
        }

        /// <summary>
        /// Method for rejecting all data of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("RejectDocument")]
        public DocumentAuthorisationResult RejectPurchasingDocument(AuthorisationRequest request)
        {
            return _authorisationService.RejectPurchasingDocument(request);
        }

        /// <summary>
        /// Method for cancelling all the lines of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("CancelDetail")]
        public DocumentAuthorisationResult CancelPurchasingDetail(AuthorisationRequest request)
        {
            return _authorisationService.CancelPurchasingDetail(request);
        }

        /// <summary>
        /// Method for cancelling all data of the specified document
        /// </summary>
        /// <param name="request">Authorisation request</param>
        /// <returns>Authorisation result</returns>
        [HttpPost]
        [Route("CancelDocument")]
        public DocumentAuthorisationResult CancelPurchasingDocument(AuthorisationRequest request)
        {
            return _authorisationService.CancelPurchasingDocument(request);
        }

        /// <summary>
        /// Web API disposes the controller at the end of each request, so the injected service is
        /// disposed with it and must not be shared beyond one request.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check only matters if disposal runs after a constructor that threw
                // before the field was set.
                _authorisationService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
