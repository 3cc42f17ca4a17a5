/*
 * Checks a PurchaseUserSettings object: AfterDocPost must be present and non-empty, and the
 * default cost-centre account must belong to the default cost-centre ledger.
 */
using Braremex.Domain.Headers;
using Braremex.Module.Purchasing.Domain;
using FluentValidation;

namespace Braremex.Module.Purchasing.Application.Validators
{
    public class PurchaseUserSettingsValidator : AbstractValidator<PurchaseUserSettings>
    {
        public PurchaseUserSettingsValidator()
        {
            RuleFor(x => x.AfterDocPost)
                .NotNull()
                .NotEmpty();

            // Compares the ledger's Code with the account's LedgerCode. If both are missing, null
            // equals null and the rule passes. A ledger coded A with no account fails.
            RuleFor(x => x.DefaultCostCentreAccount)
                .Must((x, y) => x?.DefaultCostCentreLedger?.Code == y?.LedgerCode)
                .WithMessage("Default ledger and account codes do not match");
        }
    }
}
