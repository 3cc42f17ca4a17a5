/*
 * Links a source reference number to a target reference number with an optional quantity; it has
 * no Id and no FieldIndex tags.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class PurchasingDetailLink
    {
        public int SourceReferenceNumber { get; set; }
        public int TargetReferenceNumber { get; set; }
        public decimal? Quantity { get; set; }
    }
}
