/*
 * A bank account header that adds a sort code to the Id, Code and Title it inherits.
 */
namespace Braremex.Domain.Headers {
   public class BankAccountHeader : GenericHeader {
      public string SortCode { get; set; }
   }
}
