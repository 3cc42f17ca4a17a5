/*
 * Holds two lists of favourites, one under Authorisation and one under Search.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    public class PurchasingFavouritesRequest
    {
        public List<PurchasingFavourite> Authorisation { get; set; }

        public List<PurchasingFavourite> Search { get; set; }
    }
}
