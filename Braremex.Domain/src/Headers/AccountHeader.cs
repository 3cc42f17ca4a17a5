/*
 * An account header that adds the ledger code to the Id, Code and Title it inherits.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers {
   public class AccountHeader : GenericHeader {
      public string LedgerCode { get; set; }
   }
}
