/*
 * Holds the bank details for one account, identified by the same LedgerCode and Code pair that
 * NameAccount uses, as plain strings with no FieldIndex attributes.
 */
namespace Braremex.Domain.Accounting
{
    public class NameBankInfo
    {
        public string LedgerCode { get; set; }
        public string Code { get; set; }
        public string BankName { get; set; }
        public string BankSortCode { get; set; }
        public string BankMediaType { get; set; }
        public string BankAccountType { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankTitle { get; set; }
        public string BankReference { get; set; }
    }
}
