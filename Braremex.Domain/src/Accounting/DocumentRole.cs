/*
 * Pairs a user group with a document type. It records, as text, whether that group may create the
 * type and which status a new document starts in.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting {
   public class DocumentRole {
      public string UserGroup { get; set; }
      public string DocumentType { get; set; }
      public string AllowedToCreate { get; set; }
      public string InitialStatus { get; set; }
   }
}
