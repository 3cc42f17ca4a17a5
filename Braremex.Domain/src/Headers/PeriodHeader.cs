/*
 * A period header that also holds its year code and combines the two codes into one.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers {
   public class PeriodHeader : GenericHeader {
      public string YearCode { get; set; }

      /// <summary>
      /// With YearCode "Y1" and Code "P3", this returns "Y1.P3". If Code is blank or whitespace, it
      /// returns only YearCode.
      /// </summary>
      public string YearCodePeriod {
         get {
            if (string.IsNullOrWhiteSpace(Code)) {
               return YearCode;
            }
            return YearCode + "." + Code;
         }
      }
   }
}
