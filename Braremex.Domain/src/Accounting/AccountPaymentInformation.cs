/*
 * Groups an account's bank details and payment method as plain strings. None of these properties
 * carries a FieldIndex.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting {
   public class AccountPaymentInformation {
        public string AccountNumber { get; set; }
        public string AccountType { get; set; }
        public string PaymentMethod { get; set; }
        public string SortCode { get; set; }
        public string UserReference { get; set; }
    }
}
