/*
 * Holds one user's purchasing preferences: editor focus field, an after-post setting, draft use,
 * the default cost centre ledger and account, and the default delivery address.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;
    using Braremex.Domain.Headers;

    public class PurchaseUserSettings
    {
        public EditorFocusModes FocusField { get; set; }

        public string AfterDocPost { get; set; }

        public bool UseDrafts { get; set; }

        public GenericHeader DefaultCostCentreLedger { get; set; }

        public AccountHeader DefaultCostCentreAccount { get; set; }

        public SalesLocation DefaultDeliveryAddress { get; set; }
    }
}
