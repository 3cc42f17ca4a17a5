/*
 * Summarizes one document for listing: its identity, dates, account, amount, user fields, people,
 * statuses, year and period, and comment. Number and Amount are nullable so they can be absent.
 * DocumentDate and InputDate are not nullable and hold DateTime.MinValue when unset.
 */
using Braremex.Domain.Accounting;
using System;

namespace Braremex.Domain.Headers {
   public class DocumentHeader {
      public int Id { get; set; }
      public string Type { get; set; }
      public int? Number { get; set; }
      public DateTime DocumentDate { get; set; }
      public string AccountCode { get; set; }
      public string AccountTitle { get; set; }
      public decimal? Amount { get; set; }
      public DateTime InputDate { get; set; }
      public string SourceReference { get; set; }
      public string UserField1 { get; set; }
      public string UserField2 { get; set; }
      public string UserField3 { get; set; }
      public string LocationCode { get; set; }
      public string Person { get; set; }
      public string UserId { get; set; }
      public string AuthorisationUserId { get; set; }
      public string OrderProcessingStatus { get; set; }
      public string AuthorisationStatus { get; set; }
      public string YearCode { get; set; }
      public string PeriodCode { get; set; }
      public Comment Comment { get; set; }
   }
}
