/*
 * A stock item header that adds the stock type code and the measurement.
 */
namespace Braremex.Domain.Headers {
   public class StockItemHeader : GenericHeader {
      public string StockTypeCode { get; set; }
      public string Measurement { get; set; }
   }
}
