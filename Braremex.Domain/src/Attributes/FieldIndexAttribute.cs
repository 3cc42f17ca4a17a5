/*
 * Marks a property with an integer position. AllowMultiple lets one property carry several
 * positions.
 */
using System;

namespace Braremex.Domain.Attributes {
   [AttributeUsage(System.AttributeTargets.Property, AllowMultiple = true)]
   public class FieldIndexAttribute : Attribute {
      public FieldIndexAttribute(int index) {
         Index = index;
      }
      /// <summary>
      /// Index is set only by the constructor and cannot be changed afterwards.
      /// </summary>
      public int Index {
         get;
         private set;
      }
   }
}
