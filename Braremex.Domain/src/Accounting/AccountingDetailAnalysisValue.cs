/*
 * Holds one user field value attached to a detail line, linking DetailId and UserFieldId to the
 * text Value.
 */
using Braremex.Domain.Attributes;
using Braremex.Domain.ExtentionMethods;
using Braremex.Domain.Common;

namespace Braremex.Domain.Accounting {
   public class AccountingDetailAnalysisValue {
      /// <summary>
      /// Id is nullable, unlike DetailId and UserFieldId. UserfieldTitle has no FieldIndex, so it
      /// sits outside positions 0 to 3.
      /// </summary>
      [FieldIndex(0)] public int? Id { get; set; }
      [FieldIndex(1)] public int DetailId { get; set; }
      [FieldIndex(2)] public int UserFieldId { get; set; }
      public string UserfieldTitle { get; set; }
      [FieldIndex(3)] public string Value { get; set; }
   }
}
