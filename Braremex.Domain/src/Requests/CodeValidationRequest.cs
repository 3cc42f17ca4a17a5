/*
 * Holds a code to check against a minimum length, a maximum length and an additional regular
 * expression.
 */
namespace Braremex.Domain.Requests {
   public class CodeValidationRequest {
      public string Code { get; set; }
      public int MinimumLength { get; set; }
      public int MaximumLength { get; set; }
      public string SecondaryRegex { get; set; }
   }
}
