/*
 * Reports the result of posting an invoice. It holds either a list of validation errors, or the
 * ids, types and numbers of the purchasing document and the accounting document together with the
 * accounting period and year codes. Each of the two factory methods builds one case and leaves the
 * members of the other case at their defaults.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    using Braremex.Domain;
    using Braremex.Domain.Accounting;

    public class PostedInvoiceResponse
    {
        public string AccountingDocumentType { get; set; }

        public int AccountingDocumentNumber { get; set; }

        public string PurchasingDocumentType { get; set; }

        public int PurchasingDocumentNumber { get; set; }

        public int PurchasingDocumentId { get; set; }

        public int AccountingDocumentId { get; set; }

        public string AccountingPeriodCode { get; set; }

        public string AccountingYearCode { get; set; }

        public List<ValidationError> Errors { get; set; }

        /// <summary>
        /// Sets only Errors. The ids and numbers stay 0, and the type and code strings stay null.
        /// </summary>
        public static PostedInvoiceResponse Failed(List<ValidationError> errors) => new PostedInvoiceResponse
        {
            Errors = errors
        };

        /// <summary>
        /// Errors stays null here. A null Number on either document becomes 0 through
        /// GetValueOrDefault, so a document without a number reports 0.
        /// </summary>
        public static PostedInvoiceResponse Successful(PurchasingDocument purchasingDocument, AccountingDocument accountingDocument) => new PostedInvoiceResponse
        {
            AccountingDocumentId = accountingDocument.Id,
            AccountingDocumentType = accountingDocument.Type,
            AccountingDocumentNumber = accountingDocument.Number.GetValueOrDefault(),
            PurchasingDocumentId = purchasingDocument.Id,
            PurchasingDocumentType = purchasingDocument.Type,
            PurchasingDocumentNumber = purchasingDocument.Number.GetValueOrDefault(),
            AccountingPeriodCode = accountingDocument.PeriodCode,
            AccountingYearCode = accountingDocument.YearCode
        };
    }
}
