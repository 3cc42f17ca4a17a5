/*
 * A nominal header that adds the ledger code to the generic fields.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers {
   public class NominalHeader : GenericHeader {
      public string LedgerCode { get; set; }
   }
}
