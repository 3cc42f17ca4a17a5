/*
 * Pairs a linked detail line with the purchasing detail link that goes with it.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class DetailLinks
    {
        public LinkDetailLine DetailLine { get; set; }

        public PurchasingDetailLink DetailLink { get; set; }
    }
}
