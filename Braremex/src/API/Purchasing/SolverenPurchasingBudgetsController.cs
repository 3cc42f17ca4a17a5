/*
 * Exposes budget checks for purchasing documents over HTTP under Purchasing/Budgets. The
 * controller holds one budget service, switches it into purchase-system mode when it is built,
 * passes each action to it and disposes it along with the controller.
 */
namespace Braremex.API.Purchasing
{
    using Application.Common.Accounting;
    using Domain.Accounting;
    using Domain.Common;
    using System;
    using System.Web.Http;

    /// <summary>
    /// Provides methods for manipulating SolverenPurchasingBudgets
    /// </summary>
    [RoutePrefix("Purchasing/Budgets")]
    public class SolverenPurchasingBudgetsController : ApiController
    {
        #region [Service Declarations]

        private readonly IBudgetService _budgetService;

        #endregion [Service Declarations]

        #region [Constructors]

        public SolverenPurchasingBudgetsController(IBudgetService budgetService)
        {
            // A missing service makes construction fail at once with ArgumentNullException,
            // instead of failing later inside an action.
            _budgetService = budgetService ?? throw new ArgumentNullException(nameof(budgetService));
            // This runs before any action, so every call on this instance reaches a service that
            // is already in purchase-system mode.
            _budgetService.ChangeApplicationMode(ApplicationModes.PurchaseSystem);
        }

        #endregion [Constructors]

        #region [Public API Methods]

        /// <summary>
        /// Method for checking the budget of a document
        /// </summary>
        /// <returns>Budget status</returns>
        [HttpPost]
        [Route("CheckDocument")]
        public BudgetStatus CheckDocument(PurchasingDocument document)
        {
            // The document comes from the POST body and goes to the service as it is; the
            // controller does no checks of its own.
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
            if (disposing)
            {
                _budgetService?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion [Public API Methods]
    }
}
