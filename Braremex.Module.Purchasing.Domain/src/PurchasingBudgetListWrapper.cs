/*
 * Wraps a list of budget details with three flags: SinglePeriod, HasDafs and OverBudget.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    public class PurchasingBudgetListWrapper
    {
        public List<PurchasingBudgetDetail> BudgetDetails { get; set; }

        public bool SinglePeriod { get; set; }

        public bool HasDafs { get; set; }

        public bool OverBudget { get; set; }
    }
}
