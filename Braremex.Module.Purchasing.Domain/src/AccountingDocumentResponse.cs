/*
 * Carries the VAT, net and total values, the control account, the accounting document and a
 * reference as one result. It only holds data and computes nothing.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class AccountingDocumentResponse
    {
        public decimal TotalVat { get; set; }

        public decimal TotalNet { get; set; }

        public decimal TotalValue { get; set; }

        public NameAccount ControlAccount { get; set; }

        public AccountingDocument Document { get; set; }

        public string Reference { get; set; }
    }
}
