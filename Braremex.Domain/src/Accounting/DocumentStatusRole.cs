/*
 * For a user group, document type and order processing status, holds text flags for what the group
 * may do with such documents. It also holds an amount and a threshold.
 */
namespace Braremex.Domain.Accounting {
   public class DocumentStatusRole {
      public string UserGroup { get; set; }
      public string DocumentType { get; set; }
      public string OrderProcessingStatus { get; set; }
      public string ViewDocument { get; set; }
      public string AllowAllocation { get; set; }
      public string PrintAsDocument { get; set; }
      public string BudgetCheck { get; set; }
      public string YearToDateBudgetCheck { get; set; }
      /// <summary>
      /// Amount and Threshold are non-nullable decimals, so they read 0 when not set.
      /// </summary>
      public decimal Amount { get; set; }
      public decimal Threshold { get; set; }
   }
}
