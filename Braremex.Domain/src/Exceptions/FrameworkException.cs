using System;

namespace Braremex.Domain.Exceptions {
   /// <summary>
   /// A failure the framework reports with its own message.
   /// </summary>
   public class FrameworkException : Exception {
      public FrameworkException(string message) : base(message) { }
      public FrameworkException(string message, Exception innerException) : base(message, innerException) { }
   }
}
