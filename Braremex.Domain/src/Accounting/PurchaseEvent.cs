/*
 * Records one change to a purchasing document, keyed by document type and number. The event type,
 * action, old value and new value are all kept as text.
 */
using Braremex.Domain.Attributes;
using System;

namespace Braremex.Domain.Accounting {
   public class PurchaseEvent {
      public string DocumentType { get; set; }
      public int DocumentNumber { get; set; }
      public string EventType { get; set; }
      public string Action { get; set; }
      public string OldValue { get; set; }
      public string NewValue { get; set; }
   }
}
