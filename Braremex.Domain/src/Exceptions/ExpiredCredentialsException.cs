/*
 * Thrown with a fixed message when the supplied credentials have expired.
 */
using System;

namespace Braremex.Domain.Exceptions {
   public class ExpiredCredentialsException : Exception {
      public ExpiredCredentialsException() : base("The credentials provided have expired.") { }
   }
}
