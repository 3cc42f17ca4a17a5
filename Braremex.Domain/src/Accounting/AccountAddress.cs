/*
 * Holds the address lines of an account: the same fields that Account carries at FieldIndex 14 to
 * 22, but without any FieldIndex attributes.
 */
namespace Braremex.Domain.Accounting {
    public class AccountAddress {
        public string AddressName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string PostTown { get; set; }
        public string County { get; set; }
        public string Postcode1 { get; set; }
        public string Postcode2 { get; set; }
        public string Country { get; set; }

        
    }
}
