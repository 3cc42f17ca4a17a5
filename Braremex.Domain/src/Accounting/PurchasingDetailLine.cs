/*
 * Holds one purchasing document line: document identity, codes, quantities, prices, tax, discount,
 * status and audit values. Its analysis values are in DetailAnalysisFields, which the constructor
 * starts as an empty list. Tagged properties sit at fixed positions with gaps, while untagged ones
 * such as NominalTitle, AccountTitle, BudgetCode, ProcessingStatusTitle, Person and CompanyCode
 * carry extra values. Every decimal value is nullable, so an unset amount stays distinct from
 * zero.
 */
using Braremex.Domain.Attributes;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class PurchasingDetailLine
    {
        public PurchasingDetailLine()
        {
            DetailAnalysisFields = new List<PurchasingDetailAnalysisValue>();
        }

        /// <summary>
        /// This Id is nullable, so a line can exist without one.
        /// </summary>
        [FieldIndex(0)]
        public int? Id { get; set; }

        [FieldIndex(1)]
        public int DocumentId { get; set; }

        [FieldIndex(2)]
        public string DocumentType { get; set; }

        [FieldIndex(3)]
        public int DocumentNumber { get; set; }

        [FieldIndex(4)]
        public int ReferenceNumber { get; set; }

        /// <summary>
        /// DocumentDate, DocumentNominalCode and DocumentAccountCode are untagged and sit beside
        /// the tagged NominalCode and AccountCode, so a line can carry both pairs of codes at once.
        /// </summary>
        public DateTime? DocumentDate { get; set; }

        public string DocumentNominalCode { get; set; }

        [FieldIndex(5)]
        public string NominalCode { get; set; }

        public string NominalTitle { get; set; }

        public string DocumentAccountCode { get; set; }

        [FieldIndex(7)]
        public string AccountCode { get; set; }

        public string AccountTitle { get; set; }

        public string BudgetCode { get; set; }

        [FieldIndex(9)]
        public string Description { get; set; }

        [FieldIndex(10)]
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// ItemsPerBatch, PricePerBatch, Quantity and TotalCost are independent nullable values,
        /// and nothing here computes TotalCost from the others.
        /// </summary>
        [FieldIndex(11)]
        public decimal? ItemsPerBatch { get; set; }

        [FieldIndex(12)]
        public decimal? PricePerBatch { get; set; }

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

        [FieldIndex(19)]
        public decimal? TotalCost { get; set; }

        [FieldIndex(20)]
        public string Unit { get; set; }

        [FieldIndex(26)]
        public string OrderProcessingStatus { get; set; }

        public string ProcessingStatusTitle { get; set; }

        [FieldIndex(27)]
        public decimal? ActionedQuantity { get; set; }

        [FieldIndex(31)]
        public decimal? DiscountAmount { get; set; }

        [FieldIndex(32)]
        public decimal? DiscountRate { get; set; }

        /// <summary>
        /// InputDate and InputTime are non-nullable here, unlike on SalesDetailLine, so a line
        /// whose dates are never set holds DateTime.MinValue in both.
        /// </summary>
        [FieldIndex(36)]
        public DateTime InputDate { get; set; }

        [FieldIndex(37)]
        public DateTime InputTime { get; set; }

        public string Person { get; set; }

        [FieldIndex(39)]
        public string ShowPrices { get; set; }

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

        public List<PurchasingDetailAnalysisValue> DetailAnalysisFields { get; set; }
    }
}
