/*
 * Adds a search term and a CodeOnly switch to the options inherited from LoadOptions.
 */
namespace Braremex.Domain.Requests {
   public class SearchRequest : LoadOptions {
      public bool CodeOnly { get; set; }
      public string SearchTerm { get; set; }
   }
}
