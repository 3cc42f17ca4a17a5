/*
 * Records a turnover figure for each ledger, account and year code, with tagged positions 0 to 5.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class AccountTurnover
    {
        [FieldIndex(0)]
        public string LedgerCode { get; set; }

        [FieldIndex(1)]
        public string AccountCode { get; set; }

        [FieldIndex(2)]
        public string YearCode { get; set; }

        /// <summary>
        /// This value is nullable, so a missing limit stays distinct from a limit of zero.
        /// </summary>
        [FieldIndex(3)]
        public decimal? TurnoverLimit { get; set; }

        [FieldIndex(4)]
        public decimal AccountCurrency { get; set; }

        [FieldIndex(5)]
        public decimal UserValue { get; set; }

    }
}
