/*
 * Carries the purchasing document to post as an invoice, with its currency code as a separate
 * string.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class InvoicePostRequest
    {
        public PurchasingDocument Document { get; set; }

        public string CurrencyCode { get; set; }
    }
}
