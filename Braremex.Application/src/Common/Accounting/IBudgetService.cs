using System.Collections.Generic;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using Braremex.Domain.Common;

namespace Braremex.Application.Common.Accounting
{
    /// <summary>
    /// Contract of BudgetService: budget service backed by the business object for writes and the data
    /// context for reads; every read passes through ApplySecurityAndFilters so users only see budgets
    /// at or below their group access level.
    /// </summary>
    public interface IBudgetService : IBusinessObjectServiceBase
    {
        BudgetStatus CheckDocument(AccountingDocument document);
        BudgetStatus CheckDocument(PurchasingDocument document);
        BudgetStatus CheckDocument(SalesDocument document);
        string DefaultBudget();
        List<Budget> LoadAll();
        List<Budget> LoadAll(LoadOptions options);
    }
}
