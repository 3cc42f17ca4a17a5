/*
 * Serves lists of purchasing commitments, looked up by nominal and account code or by account code
 * alone, and starts a rebuild of commitments, all through GET routes under Purchasing/Commitments.
 * Each action passes its route values to the one commitment service and returns what the service
 * returns. Unlike the budget controller, this constructor does not set an application mode on the
 * service.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Domain.Accounting;
    using System;
    using System.Collections.Generic;
    using System.Web.Http;

    /// <summary>
    /// Provides methods for manipulating SolverenPurchasingCommitments
    /// </summary>
    [RoutePrefix("Purchasing/Commitments")]
    public class SolverenPurchasingCommitmentsController : ApiController
    {
        #region [Service Declarations]

        private readonly IPurchasingCommitmentService _commitmentService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingCommitmentsController(IPurchasingCommitmentService commitmentService)
        {
            _commitmentService = commitmentService ?? throw new ArgumentNullException(nameof(commitmentService));
        }

        #endregion [Constructors]

        #region [Public API Methods]

        /// <summary>
        /// Both codes have an empty default in the route template, so a request can leave them off;
        /// the values are passed on without any check here.
        /// </summary>
        [HttpGet]
        [Route("ForNominalAccount/{nominalCode=}/{accountCode=}")]
        public List<Commitment> CommitmentsForNominalAccount(string nominalCode, string accountCode)
        {
            return _commitmentService.CommitmentsForNominalAccount(nominalCode, accountCode);
        }

        [HttpGet]
        [Route("ForAccount/{accountCode=}")]
        public List<Commitment> CommitmentsForAccount(string accountCode)
        {
            return _commitmentService.CommitmentsForAccount(accountCode);
        }

        /// <summary>
        /// The rebuild is started by a GET request and the action returns nothing, so the caller
        /// gets no count or status back.
        /// </summary>
        [HttpGet]
        [Route("RebuildCommitments")]
        public void RebuildCommitments()
        {
            _commitmentService.RebuildCommitments();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _commitmentService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
