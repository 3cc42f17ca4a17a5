/*
 * Records a committed value against a document line. The line is identified by document type,
 * document number and reference number, and the record carries nominal, account, ledger, period
 * and year codes.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class Commitment
    {
        /// <summary>
        /// Id has no FieldIndex tag, while NominalId is tagged 9 and CompanyCode is untagged.
        /// </summary>
        public int Id { get; set; }

        [FieldIndex(0)]
        public string DocumentType { get; set; }

        [FieldIndex(1)]
        public int DocumentNumber { get; set; }

        [FieldIndex(2)]
        public int ReferenceNumber { get; set; }

        [FieldIndex(3)]
        public string NominalCode { get; set; }

        [FieldIndex(4)]
        public string AccountCode { get; set; }

        [FieldIndex(5)]
        public decimal CommitmentValue { get; set; }

        [FieldIndex(6)]
        public string LedgerCode { get; set; }

        [FieldIndex(7)]
        public string PeriodCode { get; set; }

        [FieldIndex(8)]
        public string YearCode { get; set; }

        [FieldIndex(9)]
        public int NominalId { get; set; }

        public string CompanyCode { get; set; }
    }
}
