/*
 * Holds the sales details for a stock item: code and type, commodity code, net mass, volume,
 * price, process time, product reference, quantity, supply units, tax type, unit of measure and a
 * linked comment. FieldIndex values are sparse: 0, 1, 3, 7, and 12 to 22 with 15 missing.
 */
using Newtonsoft.Json;
using System;

namespace Braremex.Domain.Accounting
{
    public class SalesStockItem
    {
        [Attributes.FieldIndex(0)]
        public string Code { get; set; }
        [Attributes.FieldIndex(1)]
        public string Type { get; set; }
        [Attributes.FieldIndex(3)]
        public string CommodityCode { get; set; }
        [Attributes.FieldIndex(7)]
        public decimal NetMass { get; set; }
        [Attributes.FieldIndex(12)]
        public decimal Price { get; set; }
        [Attributes.FieldIndex(13)]
        public decimal ProcessTime { get; set; }
        [Attributes.FieldIndex(14)]
        public string ProductReference { get; set; }
        [Attributes.FieldIndex(16)]
        public decimal Quantity { get; set; }
        [Attributes.FieldIndex(17)]
        public decimal SupplyUnits { get; set; }
        [Attributes.FieldIndex(18)]
        public string TaxType { get; set; }
        [Attributes.FieldIndex(19)]
        public string Title { get; set; }
        [Attributes.FieldIndex(20)]
        public string UnitOfMeasure { get; set; }
        [Attributes.FieldIndex(21)]
        public int UnitDecimalPlaces { get; set; }
        [Attributes.FieldIndex(22)]
        public decimal Volume { get; set; }
        /// <summary>
        /// Non-nullable and hidden from JSON; with no comment it stays 0, and JSON carries only the
        /// Comment object.
        /// </summary>
        [JsonIgnore]
        public int CommentId { get; set; }
        public Comment Comment { get; set; }
    }
}
