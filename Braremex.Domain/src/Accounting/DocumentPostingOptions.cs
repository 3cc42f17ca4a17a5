/*
 * Collects the per-request switches for posting a document; PostDocumentRequest carries them next
 * to the document. Every option is nullable or a reference type. A null value therefore means the
 * caller left that option unset, which is different from an explicit false or a chosen enum value.
 */
using Braremex.Domain.Common;
using System;

namespace Braremex.Domain.Accounting {
    public class DocumentPostingOptions {
      #region Properties
      public PostingDestinations? PostingDestination { get; set; }
      public bool? CheckAllDates { get; set; }
      public bool? AllowAfterPeriodEnd { get; set; }
      public bool? AllowBeforePeriodStart { get; set; }
      public bool? AllowBeforeOldDays { get; set; }
      public bool? AllowAfterToday { get; set; }
      public bool? AllowPostToClosedPeriod { get; set; }
      public bool? UseAlternateDocumentNumber { get; set; }
      public bool? ComputeCurrencies { get; set; }
      public DocumentCurrencySources? DocumentCurrencySource { get; set; }
      public bool? IgnoreInputAllowed { get; set; }
      public bool? IgnoreTaxDates { get; set; }
      /// <summary>
      /// ReversePosting selects a reversal mode. The five Reversing* properties that follow
      /// describe the reversing document by its type, number, year, period and date.
      /// </summary>
      public ReversePostingOptions? ReversePosting { get; set; }
      public bool? TestMode { get; set; }
      public string ReversingDocumentType { get; set; }
      public int? ReversingDocumentNumber { get; set; }
      public string ReversingDocumentYear { get; set; }
      public string ReversingDocumentPeriod { get; set; }
      public DateTime? ReversingDocumentDate { get; set; }
      public bool? ForceUserValues { get; set; }
      public bool? RelaxValidation { get; set; }
      public bool? PostingFromHold { get; set; }
      public bool? DontDeleteHoldComments { get; set; }
      public bool? DirectAllocation { get; set; }
      public bool? IgnorePaymentTerms { get; set; }
      public MissingMandatoryUserfieldActions? MissingMandatoryUserfieldAction { get; set; }
      public bool? PreserveInputDate { get; set; }
      public DefaultPeriodMethods? DefaultPeriodMethod { get; set; }
      /// <summary>
      /// NoCrossReference is a yes/no switch, while CrossReferenceMode picks one of the
      /// CrossReferenceModes values. Each can be set or left null on its own.
      /// </summary>
      public bool? NoCrossReference { get; set; }
      public CrossReferenceModes? CrossReferenceMode { get; set; }
      public bool? DisableBudgetCheck { get; set; }
      #endregion
   }
}
