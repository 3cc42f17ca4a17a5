/*
 * Holds the figures for one budget line and the company, ledger, account, period and user field
 * they apply to.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    public class PurchasingBudgetDetail
    {
        /// <summary>
        /// These four figures are nullable, so a missing one is null. Spent is a plain decimal and
        /// defaults to 0.
        /// </summary>
        public decimal? RemainingBudget { get; set; }

        public decimal? Actuals { get; set; }

        public decimal? Balance { get; set; }

        public decimal? Commitments { get; set; }

        public string Nominal { get; set; }

        public string Account { get; set; }

        public string Budget { get; set; }

        public decimal Spent { get; set; }

        public string Company { get; set; }

        public string Ledger { get; set; }

        public string Period { get; set; }

        public int? UserfieldDataType { get; set; }

        public string UserfieldTitle { get; set; }

        public string UserfieldValue { get; set; }

        public string YearCode { get; set; }

        public string LedgerAccountMode { get; set; }

        public string BudgetMode { get; set; }

        public string IncludeReg { get; set; }

        public string PeriodTitle { get; set; }

        /// <summary>
        /// Uses this same type, so details can nest to any depth.
        /// </summary>
        public List<PurchasingBudgetDetail> DAFBudgetDetails { get; set; }
    }
}
