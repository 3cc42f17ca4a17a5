using System;

namespace Braremex.Domain.Exceptions {
   /// <summary>
   /// The caller may not use the resource; answered with 401.
   /// </summary>
   public class UnauthorisedException : Exception {
      public UnauthorisedException(string message) : base(message) { }
      public UnauthorisedException(string message, Exception innerException) : base(message, innerException) { }
   }
}
