/*
 * Links a source reference number to a target one with an optional quantity; no property carries a
 * FieldIndex tag.
 */
namespace Braremex.Domain.Accounting
{
    using Braremex.Domain.Attributes;
    using System;

    /// <summary>
    /// Braremex.Domain.Accounting.SalesDetailLink
    /// </summary>
    public class SalesDetailLink
    {
        public int SourceReferenceNumber { get; set; }

        public int TargetReferenceNumber { get; set; }

        public Nullable<decimal> Quantity { get; set; }
    }
}
