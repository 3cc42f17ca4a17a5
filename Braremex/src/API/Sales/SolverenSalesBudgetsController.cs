/*
 * Exposes the budget service over HTTP under Sales/Budgets: a POST checks a purchasing document
 * against budget and a GET returns the default budget.
 */
using System;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.API.Sales
{
    [RoutePrefix("Sales/Budgets")]
    public class SolverenSalesBudgetsController : ApiController
    {
        private readonly IBudgetService _budgetService;

        public SolverenSalesBudgetsController(IBudgetService budgetService)
        {
            _budgetService = budgetService ?? throw new ArgumentNullException(nameof(budgetService));
            // The service is switched to sales mode here, before any action can call it, so both
            // endpoints answer in that mode.
            _budgetService.ChangeApplicationMode(ApplicationModes.Sales);
        }

        [HttpPost]
        [Route("CheckDocument")]
        public BudgetStatus CheckDocument(PurchasingDocument document)
        {
            return _budgetService.CheckDocument(document);
        }

        [HttpGet]
        [Route("DefaultBudget")]
        public string DefaultBudget()
        {
            return _budgetService.DefaultBudget();
        }
        
        protected override void Dispose(bool disposing)
        {
            // The controller owns the injected service and disposes it with itself.
            if (disposing) _budgetService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
