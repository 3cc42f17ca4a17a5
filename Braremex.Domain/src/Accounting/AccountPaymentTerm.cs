/*
 * Holds one payment term for a ledger account as a plain record. Every stored value carries a
 * FieldIndex tag from 0 to 13, in the same order as the declarations. The class has no logic, so
 * none of its codes, rates or periods are checked or derived here.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class AccountPaymentTerm
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string LedgerCode { get; set; }

        [FieldIndex(2)]
        public string AccountCode { get; set; }

        [FieldIndex(3)]
        public string ProfileCode { get; set; }

        [FieldIndex(4)]
        public string Terms { get; set; }

        [FieldIndex(5)]
        public string Title { get; set; }

        [FieldIndex(6)]
        public string TermType { get; set; }

        [FieldIndex(7)]
        public int TermMonths { get; set; }

        [FieldIndex(8)]
        public int TermDays { get; set; }

        [FieldIndex(9)]
        public decimal TermRate { get; set; }

        [FieldIndex(10)]
        public int GracePeriod { get; set; }

        [FieldIndex(11)]
        public string WriteOffType { get; set; }

        [FieldIndex(12)]
        public decimal WriteOffValue { get; set; }

        [FieldIndex(13)]
        public string DiscountNominalCode { get; set; }

        /// <summary>
        /// CompanyCode has no FieldIndex tag, so it sits outside the positions 0 to 13 that the
        /// other properties use.
        /// </summary>
        public string CompanyCode { get; set; }

    }
}
