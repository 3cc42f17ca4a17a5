/*
 * Records one split of a value to a nominal for a document detail line. It holds the document
 * type, number and reference, the account and ledger, the nominal by code and id, a rate, a type,
 * a value and an authorising user. FieldIndex values run from 0 to 15 without gaps; CompanyCode
 * has none.
 */
using System;

namespace Braremex.Domain.Accounting
{
    public class NominalSplit
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public int DetailId { get; set; }
        [Attributes.FieldIndex(2)]
        public string DocumentType { get; set; }
        [Attributes.FieldIndex(3)]
        public int DocumentNumber { get; set; }
        [Attributes.FieldIndex(4)]
        public int ReferenceNumber { get; set; }
        [Attributes.FieldIndex(5)]
        public string AccountCode { get; set; }
        [Attributes.FieldIndex(6)]
        public string LedgerCode { get; set; }
        [Attributes.FieldIndex(7)]
        public string NominalCode { get; set; }
        [Attributes.FieldIndex(8)]
        public decimal Rate { get; set; }
        [Attributes.FieldIndex(9)]
        public string Type { get; set; }
        /// <summary>
        /// A plain int counter; nothing in this class changes it apart from its setter.
        /// </summary>
        [Attributes.FieldIndex(10)]
        public int UpdateCount { get; set; }
        [Attributes.FieldIndex(11)]
        public decimal Value { get; set; }
        [Attributes.FieldIndex(12)]
        public int NominalId { get; set; }
        [Attributes.FieldIndex(13)]
        public int AccountId { get; set; }
        [Attributes.FieldIndex(14)]
        public int DatabaseId { get; set; }
        [Attributes.FieldIndex(15)]
        public string AuthUser { get; set; }
        public string CompanyCode { get; set; }
    }
}
