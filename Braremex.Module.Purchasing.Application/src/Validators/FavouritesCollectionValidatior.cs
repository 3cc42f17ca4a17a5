/*
 * Validates a list of purchasing favourites by applying FavouritesValidator to each entry.
 */
using System.Collections.Generic;
using Braremex.Module.Purchasing.Domain;
using FluentValidation;

namespace Braremex.Module.Purchasing.Application.Validators
{
    public class FavouritesCollectionValidatior:AbstractValidator<List<PurchasingFavourite>>
    {
        public FavouritesCollectionValidatior()
        {
          RuleForEach(x => x).SetValidator(new FavouritesValidator());
        }
    }
}
