/*
 * Names the nominal, account, year and period codes for a balance calculation.
 */
namespace Braremex.Domain.Requests
{
    public class BalanceCalculationRequest
    {
        public string NominalCode { get; set; }

        public string AccountCode { get; set; }

        public string YearCode { get; set; }

        public string PeriodCode { get; set; }
    }
}
