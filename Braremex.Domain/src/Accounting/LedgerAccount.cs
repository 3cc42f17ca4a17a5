/*
 * Pairs a ledger code with an account code, with no FieldIndex tags.
 */
namespace Braremex.Domain.Accounting
{
    public class LedgerAccount
    {
        public string LedgerCode { get; set; }

        public string AccountCode { get; set; }
    }
}
