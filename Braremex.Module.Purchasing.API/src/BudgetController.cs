/*
 * Exposes budget review and budget checks as POST routes under BudgetReview. Each action rejects a
 * null body with ArgumentNullException and otherwise hands the body straight to the injected
 * budget review service, returning its result unchanged. The controller disposes that service
 * after its own base disposal.
 */
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Domain;
using Braremex.Module.Purchasing.Application.Common;
using System;
using System.Web.Http;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.API
{
    [RoutePrefix("BudgetReview")]
    public class BudgetController : ApiController
    {
        private readonly IBudgetReviewService _budgetService;

        public BudgetController(IBudgetReviewService budgetService)
        {
            // A missing service fails at construction rather than on the first request.
            _budgetService = budgetService ?? throw new ArgumentNullException(nameof(budgetService));
        }

        [HttpPost]
        [Route("ReviewBudget")]
        public PurchasingBudgetListWrapper ReviewBudget(PurchasingDocument document)
        {
            if(document == null) { throw new ArgumentNullException(nameof(document));}
            // The second argument is fixed at true for every request made through this route.
            return _budgetService.ReviewBudget(document, true);
        }

        [HttpPost]
        [Route("CheckBudget")]
        public BudgetStatus CheckBudget(PurchasingDocument document)
        {
            if (document == null) { throw new ArgumentNullException(nameof(document)); }
            return _budgetService.CheckBudget(document);
        }

        [HttpPost]
        [Route("CheckDocumentStatusRole")]
        public bool CheckDocumentStatusRole(DocumentStatusRoleRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }
            return _budgetService.CheckDocumentStatusRole(request);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _budgetService?.Dispose();
        }
    }
}
