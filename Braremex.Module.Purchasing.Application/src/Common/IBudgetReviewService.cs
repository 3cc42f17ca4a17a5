/*
 * Declares budget review and checking of a purchasing document, and a status role check.
 */
using System;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;
using Braremex.Module.Purchasing.Domain;

namespace Braremex.Module.Purchasing.Application.Common
{
    public interface IBudgetReviewService : IDisposable
    {
        /// <summary>
        /// The default true applies only when the call is made through this interface type.
        /// </summary>
        PurchasingBudgetListWrapper ReviewBudget(PurchasingDocument document, bool loadFullBudget = true);
        BudgetStatus CheckBudget(PurchasingDocument document);
        bool CheckDocumentStatusRole(DocumentStatusRoleRequest request);
    }
}
