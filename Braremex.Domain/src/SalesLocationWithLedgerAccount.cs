/*
 * Bundles a sales location with its ledger and core account.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Domain
{
    public class SalesLocationWithLedgerAccount
    {
        public SalesLocation Location { get; set; }

        public Ledger Ledger { get; set; }

        public CoreAccount Account { get; set; }
    }
}
