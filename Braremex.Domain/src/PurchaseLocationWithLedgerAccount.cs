/*
 * Bundles a purchase location with its ledger and core account.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Domain
{
    public class PurchaseLocationWithLedgerAccount
    {
        public PurchaseLocation Location { get; set; }

        public Ledger Ledger { get; set; }

        public CoreAccount Account { get; set; }
    }
}
