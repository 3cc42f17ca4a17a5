/*
 * Holds the purchasing details for a stock item: code and type, supplier account and ledger, order
 * quantities, batch size, lead time, price, tax type, unit of measure and a linked comment.
 * FieldIndex values skip 3, 7, 13 and 17, so the indexes are not contiguous.
 */
using Newtonsoft.Json;
using System;

namespace Braremex.Domain.Accounting
{
    public class PurchaseStockItem
    {
        [Attributes.FieldIndex(0)]
        public string Code { get; set; }
        [Attributes.FieldIndex(1)]
        public string Type { get; set; }
        [Attributes.FieldIndex(2)]
        public string AccountCode { get; set; }
        [Attributes.FieldIndex(4)]
        public decimal ItemsPerBatch { get; set; }
        [Attributes.FieldIndex(5)]
        public decimal LeadTime { get; set; }
        [Attributes.FieldIndex(6)]
        public string LedgerCode { get; set; }
        [Attributes.FieldIndex(8)]
        public string Notes { get; set; }
        [Attributes.FieldIndex(9)]
        public decimal EconomicalOrderQuantity { get; set; }
        [Attributes.FieldIndex(10)]
        public decimal MinimumOrderQuantity { get; set; }
        /// <summary>
        /// PreferredSupplier is an int, not a code string like AccountCode.
        /// </summary>
        [Attributes.FieldIndex(11)]
        public int PreferredSupplier { get; set; }
        [Attributes.FieldIndex(12)]
        public decimal Price { get; set; }
        [Attributes.FieldIndex(14)]
        public string ProductReference { get; set; }
        [Attributes.FieldIndex(15)]
        public string ProductTitle { get; set; }
        [Attributes.FieldIndex(16)]
        public decimal Quantity { get; set; }
        [Attributes.FieldIndex(18)]
        public string TaxType { get; set; }
        [Attributes.FieldIndex(19)]
        public string Title { get; set; }
        [Attributes.FieldIndex(20)]
        public string UnitOfMeasure { get; set; }
        [Attributes.FieldIndex(21)]
        public int UnitDecimalPlaces { get; set; }
        /// <summary>
        /// A non-nullable int hidden from JSON: with no comment it stays 0, and JSON carries only
        /// the Comment object.
        /// </summary>
        [JsonIgnore]
        public int CommentId { get; set; }
        public Comment Comment { get; set; }
    }
}
