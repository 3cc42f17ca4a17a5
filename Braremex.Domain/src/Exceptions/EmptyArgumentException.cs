/*
 * Puts the name into the message only: passing "Code" gives "Code cannot be empty", and ParamName
 * is not set.
 */
using System;

namespace Braremex.Domain.Exceptions {
   public class EmptyArgumentException : ArgumentException {
      public EmptyArgumentException(string argumentName) : 
         base($"{argumentName} cannot be empty") { }
   }
}
