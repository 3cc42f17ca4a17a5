/*
 * A stock type header that adds the diminishing method.
 */
namespace Braremex.Domain.Headers {
   public class StockTypeHeader : GenericHeader {
      public string DiminishingMethod { get; set; }
   }
}
