/*
 * Asks for a security check on an account under a nominal, each given by id and code. It carries
 * an IgnoreInputAllowed switch with the same name as the one in DocumentPostingOptions.
 */
namespace Braremex.Domain.Requests {
   public class NominalAccountAccessCheckRequest {
      public Common.SecurityCheck Check { get; set; }
      public int NominalId { get; set; }
      public string NominalCode { get; set; }
      public int AccountId { get; set; }
      public string AccountCode { get; set; }
      public bool IgnoreInputAllowed { get; set; }

   }
}
