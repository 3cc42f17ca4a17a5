/*
 * Requires each purchasing favourite to have a non-null, non-empty title and a non-null criteria
 * value.
 */
using Braremex.Module.Purchasing.Domain;
using FluentValidation;

namespace Braremex.Module.Purchasing.Application.Validators
{
    internal class FavouritesValidator:AbstractValidator<PurchasingFavourite>
    {
        public FavouritesValidator()
        {
            RuleFor(x => x.Title)
                .NotNull()
                .NotEmpty();
            RuleFor(x=>x.Criteria)
                .NotNull();
        }
    }
}
