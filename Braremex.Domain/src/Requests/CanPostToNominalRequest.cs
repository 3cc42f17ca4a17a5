/*
 * Asks whether a nominal code can be posted to within the given company and database.
 */
namespace Braremex.Domain.Requests {
   public class CanPostToNominalRequest {
      public string NominalCode { get; set; }
      public string CompanyCode { get; set; }
      public int DatabaseId { get; set; }
   }
}
