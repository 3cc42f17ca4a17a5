/*
 * Passes commitment lookups under Sales/Commitments straight to the commitment service, either by
 * nominal and account code or by account code alone, and disposes the service with the controller.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Accounting;

namespace Braremex.API.Sales
{
    [RoutePrefix("Sales/Commitments")]
    public class SolverenSalesCommitmentsController : ApiController
    {
        private readonly ISalesCommitmentService _commitmentService;

        public SolverenSalesCommitmentsController(ISalesCommitmentService commitmentService)
        {
            // Unlike the other sales controllers, this one does not change the service's
            // application mode.
            _commitmentService = commitmentService ?? throw new ArgumentNullException(nameof(commitmentService));
        }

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

        protected override void Dispose(bool disposing)
        {
            if (disposing) _commitmentService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
