/*
 * Pairs a nominal header with an account header.
 */
using Braremex.Domain.Headers;

namespace Braremex.Domain
{
    public class StockItemNominalAccount
    {
        public NominalHeader Nominal { get; set; }

        public AccountHeader Account { get; set; }
    }
}
