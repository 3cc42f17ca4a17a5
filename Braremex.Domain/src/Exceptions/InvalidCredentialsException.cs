/*
 * Thrown with a fixed message when the supplied credentials are invalid.
 */
using System;

namespace Braremex.Domain.Exceptions {
   public class InvalidCredentialsException : Exception {
      public InvalidCredentialsException() : base("The credentials provided are invalid.") { }
   }
}
