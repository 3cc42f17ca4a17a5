/*
 * Holds the name and address record for an account, identified by a ledger code and an account
 * code. It also carries contact, tax, remittance, factoring and limit details. Unlike most classes
 * beside it, none of its properties has a FieldIndex attribute. The postcode is split over two
 * properties, Postcode1 and Postcode2.
 */
namespace Braremex.Domain.Accounting
{
    public class NameAccount
    {
        public string LedgerCode { get; set; }
        public string Code { get; set; }
        public string Prename { get; set; }
        public string AddressName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string PostTown { get; set; }
        public string County { get; set; }
        public string Postcode1 { get; set; }
        public string Postcode2 { get; set; }
        public string Country { get; set; }
        public string Salutation { get; set; }
        public string Contact { get; set; }
        public string Telephone { get; set; }
        public string FaxNumber { get; set; }
        public string TaxNumber { get; set; }
        public string EmailAddress { get; set; }
        public string RemittanceStatementComment { get; set; }
        public string FactorLedger { get; set; }
        public string FactorAccount { get; set; }
        /// <summary>
        /// CreditLimit and TurnoverLimit are nullable, so null can stand apart from a limit of
        /// zero.
        /// </summary>
        public decimal? CreditLimit { get; set; }
        public string TaxCountryCode { get; set; }
        public string AddressFormat { get; set; }
        public decimal? TurnoverLimit { get; set; }
    }
}
