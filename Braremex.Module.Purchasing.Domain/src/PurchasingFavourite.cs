/*
 * Names a saved set of purchasing search criteria with a title.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public class PurchasingFavourite
    {
        public string Title { get; set; }

        public PurchasingSearch Criteria { get; set; }
    }
}
