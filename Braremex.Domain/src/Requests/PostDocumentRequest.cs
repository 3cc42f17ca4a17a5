/*
 * Pairs a document of any reference type with the DocumentPostingOptions for posting it.
 */
using Braremex.Domain.Accounting;

namespace Braremex.Domain.Requests {
   public class PostDocumentRequest<T> where T : class {
      public DocumentPostingOptions Options { get; set; }
      public T Document { get; set; }
   }
}
