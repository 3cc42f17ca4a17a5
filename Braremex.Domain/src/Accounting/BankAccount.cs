/*
 * Describes a bank account with its nominal and account codes, sort code, balance and last sheet
 * number. The InputAllowed flag is stored as a Y/N string in InputAllowedBacking, which holds
 * FieldIndex 10 and is kept out of JSON. JSON carries the bool view instead, so deserializing sets
 * the backing through the InputAllowed setter.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class BankAccount
    {
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Code { get; set; }

        [FieldIndex(2)]
        public string Title { get; set; }

        [FieldIndex(3)]
        public string NominalCode { get; set; }

        [FieldIndex(4)]
        public string AccountCode { get; set; }

        [FieldIndex(5)]
        public string SortCode { get; set; }

        [FieldIndex(6)]
        public decimal Balance { get; set; }

        [FieldIndex(7)]
        public int LastSheet { get; set; }

        [FieldIndex(8)]
        public string Type { get; set; }

        [FieldIndex(9)]
        public int AccessLevel { get; set; }

        [JsonIgnore]
        [FieldIndex(10)]
        public string InputAllowedBacking { get; private set; } = "N";

        public bool InputAllowed
        {
            get
            {
                // Only an exact "Y" reads as true. "N", null, a lowercase "y" or any other text
                // reads as false, and the default "N" makes a new object read false.
                return InputAllowedBacking == "Y";
            }

            set
            {
                InputAllowedBacking = value ? "Y" : "N";
            }
        }

        [JsonIgnore]
        public int CommentId { get; set; }

        public Comment Comment { get; set; }

        public string CompanyCode { get; set; }
    }
}
