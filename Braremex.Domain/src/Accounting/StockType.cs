/*
 * Holds one stock type record. Its properties have fixed FieldIndex positions from 0 to 29 for
 * indexed field access, and Newtonsoft.Json attributes shape its JSON form. The print flag is
 * stored as a one-letter string but exposed as a bool, and the comment appears both as a numeric
 * CommentId and as a Comment object.
 */
using Braremex.Domain.Attributes;
using Braremex.Domain.Common;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
	public class StockType
	{
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Code { get; set; }

        [FieldIndex(2)]
        public decimal AllocatedQuantity { get; set; }

        [FieldIndex(3)]
        public string AlternativeStockCode { get; set; }

        [FieldIndex(4)]
        public decimal CostPrice { get; set; }

        [FieldIndex(5)]
        public string Description { get; set; }

        [FieldIndex(6)]
        public string DiminishingMethod { get; set; }

        [FieldIndex(7)]
        public decimal InStockQuantity { get; set; }

        [FieldIndex(8)]
        public decimal MaximumStockQuantity { get; set; }

        [FieldIndex(9)]
        public decimal MinimumStockQuantity { get; set; }

        [FieldIndex(10)]
        public string Name { get; set; }

        [FieldIndex(11)]
        public string Node { get; set; }

        [FieldIndex(12)]
        public decimal MinimumOrderQuantity { get; set; }

        [FieldIndex(13)]
        public string Parent { get; set; }

        [FieldIndex(14)]
        public decimal PurchaseOrderedQuantity { get; set; }

        /// <summary>
        /// Stored value for the print flag, indexed at 15 and kept out of JSON so serialized output
        /// carries the PrintStatus bool instead. The setter is private, so outside code changes it
        /// only through PrintStatus, and a new instance starts as "N".
        /// </summary>
        [FieldIndex(15)]
        [JsonIgnore]
        public string PrintStatusBacking { get; private set; } = "N";

        public bool PrintStatus
        {
            // Only an exact "Y" reads as true; "N", null, a lowercase "y" or any other text reads
            // as false, and the setter writes back only "Y" or "N".
            get { return PrintStatusBacking == "Y"; }
            set { PrintStatusBacking = value ? "Y" : "N"; }
        }

        [FieldIndex(16)]
        public decimal ReorderThreshold { get; set; }

        [FieldIndex(17)]
        public string SecondaryCode { get; set; }

        [FieldIndex(18)]
        public decimal ShelfLife { get; set; }

        [FieldIndex(19)]
        public decimal SalesOrderedQuantity { get; set; }

        [FieldIndex(20)]
        public decimal StandardCostPrice1 { get; set; }

        [FieldIndex(21)]
        public decimal StandardCostPrice2 { get; set; }

        [FieldIndex(22)]
        public string TaxType { get; set; }

        [FieldIndex(23)]
        public string Title { get; set; }

        [FieldIndex(24)]
        public string UnitOfMeasure { get; set; }

        [FieldIndex(25)]
        public int UnitDecimalPlaces { get; set; }

        [FieldIndex(26)]
        public string VatCode { get; set; }

        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }

        [FieldIndex(28)]
        public bool UseDates { get; set; }

        [FieldIndex(29)]
        public bool UseBatch { get; set; }
    }
}
