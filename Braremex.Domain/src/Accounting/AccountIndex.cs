/*
 * Records one index value for an account, identified by ledger code and account code. FieldIndex
 * positions 0 to 5 follow the declaration order.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting {
   public class AccountIndex {
      [FieldIndex(0)] public int Id { get; set; }
      [FieldIndex(1)] public string LedgerCode { get; set; }
      [FieldIndex(2)] public string AccountCode { get; set; }
      [FieldIndex(3)] public string IndexCode { get; set; }
      [FieldIndex(4)] public string Value { get; set; }
      [FieldIndex(5)] public string Title { get; set; }
   }
}
