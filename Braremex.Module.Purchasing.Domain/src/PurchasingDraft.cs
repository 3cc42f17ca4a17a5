/*
 * Holds a draft purchasing document: its header, supplier, delivery, period and currency, along
 * with loosely typed detail lines and user fields.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System;
    using System.Collections.Generic;

    using Braremex.Domain.Accounting;
    using Braremex.Domain.Common;

    public class PurchasingDraft
    {
        public string Type { get; set; }

        public Comment Comment { get; set; }

        public SalesLocation Delivery { get; set; }

        /// <summary>
        /// The lines are plain objects, so this class does not check their shape.
        /// </summary>
        public List<object> DetailLines { get; set; }

        /// <summary>
        /// An int, so this member cannot hold a fractional discount.
        /// </summary>
        public int Discount { get; set; }

        public System.DateTime? DocumentDate { get; set; }

        public string OrderProcessingStatus { get; set; }

        public Period Period { get; set; }

        public DateTime? RequiredDate { get; set; }

        public string SourceReference { get; set; }

        public string StatusTitle { get; set; }

        public PurchaseLocation Supplier { get; set; }

        /// <summary>
        /// The three user fields are object, so each may hold a value of any type.
        /// </summary>
        public object UserField1 { get; set; }

        public object UserField2 { get; set; }

        public object UserField3 { get; set; }

        public bool LinesRemoved { get; set; }

        public Currency Currency { get; set; }
    }
}
