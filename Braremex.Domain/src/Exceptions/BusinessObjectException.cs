/*
 * Carries business rule errors, and the given text becomes the exception message.
 */
using System;

namespace Braremex.Domain.Exceptions {
   public class BusinessObjectException : Exception {
      public BusinessObjectException(string errors) : base(errors) { }
   }
}
