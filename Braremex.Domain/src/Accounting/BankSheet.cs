/*
 * Records one numbered sheet of a bank account with its value and opening balance, tagged at
 * positions 0 to 3.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class BankSheet
    {
        [FieldIndex(0)]
        public string BankAccountCode { get; set; }

        [FieldIndex(1)]
        public int SheetNumber { get; set; }

        [FieldIndex(2)]
        public decimal Value { get; set; }

        [FieldIndex(3)]
        public decimal OpeningBalance { get; set; }
    }
}
