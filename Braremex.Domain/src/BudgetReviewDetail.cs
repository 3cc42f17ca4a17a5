/*
 * Holds one budget review row, keyed by nominal, account, budget and year codes, with its amount,
 * spent, commitment, budget and variance figures.
 */
namespace Braremex.Domain
{
    public class BudgetReviewDetail
    {
        public string NominalCode { get; set; }

        public string AccountCode { get; set; }

        public string BudgetCode { get; set; }

        public string YearCode { get; set; }

        public decimal Amount { get; set; }

        public decimal Spent { get; set; }

        public decimal Commitment { get; set; }

        public decimal Budget { get; set; }

        public decimal Variance { get; set; }
    }
}
