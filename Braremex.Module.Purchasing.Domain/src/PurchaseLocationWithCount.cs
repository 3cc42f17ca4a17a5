/*
 * Pairs a purchase location with a count of its available lines.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class PurchaseLocationWithCount
    {
        public PurchaseLocation Location { get; set; }

        public int AvailableLines { get; set; }
    }
}
