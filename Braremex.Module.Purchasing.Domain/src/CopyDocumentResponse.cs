/*
 * Returns a purchasing document together with its period, supplier and delivery location, each as
 * a separate member.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class CopyDocumentResponse
    {
        public PurchasingDocument Document { get; set; }

        public Period Period { get; set; }

        public PurchaseLocation Supplier { get; set; }

        public SalesLocation Delivery { get; set; }
    }
}
