/*
 * Asks for a security check against a nominal, given both by id and by code.
 */
namespace Braremex.Domain.Requests {
   public class NominalAccessCheckRequest {
      public Common.SecurityCheck Check { get; set; }
      public int NominalId { get; set; }
      public string NominalCode { get; set; }
   }
}
