/*
 * Holds one sales document line: document identity, nominal and account codes, amounts,
 * quantities, tax, discount, status and audit values. Unlike PurchasingDetailLine it has no
 * constructor and no analysis list, tags BudgetCode at FieldIndex 30, and makes InputDate and
 * InputTime nullable. DocumentDate, Location, Person and CompanyCode are untagged and carry extra
 * values.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;
using System;

namespace Braremex.Domain.Accounting
{
    public class SalesDetailLine
    {
        [FieldIndex(0)]
        public int? Id { get; set; }

        [FieldIndex(1)]
        public int DocumentId { get; set; }

        [FieldIndex(2)]
        public string DocumentType { get; set; }

        [FieldIndex(3)]
        public int DocumentNumber { get; set; }

        public DateTime? DocumentDate { get; set; }

        [FieldIndex(4)]
        public int ReferenceNumber { get; set; }

        [FieldIndex(5)]
        public string NominalCode { get; set; }

        [FieldIndex(7)]
        public string AccountCode { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Amount and TotalAmount are separate nullable values at FieldIndex 8 and 18. Nothing here
        /// derives one from the other or from Quantity and DiscountRate.
        /// </summary>
        [FieldIndex(8)]
        public decimal? Amount { get; set; }

        [FieldIndex(9)]
        public string Description { get; set; }

        [FieldIndex(10)]
        public DateTime? DueDate { get; set; }

        [FieldIndex(13)]
        public decimal? Quantity { get; set; }

        [FieldIndex(14)]
        public string Status { get; set; }

        [FieldIndex(15)]
        public string StockItemCode { get; set; }

        [FieldIndex(16)]
        public string StockTypeCode { get; set; }

        [FieldIndex(17)]
        public string TaxCode { get; set; }

        [FieldIndex(18)]
        public decimal? TotalAmount { get; set; }

        [FieldIndex(20)]
        public string Unit { get; set; }

        [FieldIndex(26)]
        public string OrderProcessingStatus { get; set; }

        /// <summary>
        /// ActionedQuantity and AllocatedQuantity are nullable, so null stays distinct from a
        /// quantity of zero.
        /// </summary>
        [FieldIndex(27)]
        public decimal? ActionedQuantity { get; set; }

        [FieldIndex(28)]
        public decimal? AllocatedQuantity { get; set; }

        [FieldIndex(30)]
        public string BudgetCode { get; set; }

        [FieldIndex(31)]
        public decimal? DiscountAmount { get; set; }

        [FieldIndex(32)]
        public decimal? DiscountRate { get; set; }

        /// <summary>
        /// These are nullable here, so a line can hold no input date or time instead of
        /// DateTime.MinValue.
        /// </summary>
        [FieldIndex(36)]
        public DateTime? InputDate { get; set; }

        [FieldIndex(37)]
        public DateTime? InputTime { get; set; }

        public string Person { get; set; }

        [FieldIndex(40)]
        public string UserField1 { get; set; }
        [FieldIndex(41)]
        public string UserField2 { get; set; }
        [FieldIndex(42)]
        public string UserField3 { get; set; }

        [FieldIndex(43)]
        public int UpdateCount { get; set; }

        [FieldIndex(44)]
        public string UserId { get; set; }

        [FieldIndex(45)]
        public decimal? TaxRate { get; set; }

        [FieldIndex(48)]
        public string AuthorisationUserId { get; set; }

        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }

        /// <summary>
        /// This value is nullable, so a line can carry no source detail id.
        /// </summary>
        [FieldIndex(50)]
        public int? SourceDetailId { get; set; }

        [FieldIndex(52)]
        public string YearCode { get; set; }

        [FieldIndex(53)]
        public string PeriodCode { get; set; }

        public string CompanyCode { get; set; }
    }
}
