/*
 * Stores one user field value for an account. Beside the value it keeps a copy of the field's
 * title, description, mandatory flag, type and key list. Two navigation properties link it back to
 * its CoreAccount and to a UserfieldDefinition, and both are kept out of JSON.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    public class AccountUserfieldValue
    {
        /// <summary>
        /// Id has no FieldIndex tag, so the numbering starts at AccountId with 0.
        /// </summary>
        public int Id { get; set; }

        [FieldIndex(0)]
        public int AccountId { get; set; }

        [FieldIndex(1)]
        public int LedgerId { get; set; }

        [FieldIndex(2)]
        public int UserFieldId { get; set; }

        [FieldIndex(3)]
        public string Title { get; set; }

        [FieldIndex(4)]
        public string Description { get; set; }

        [FieldIndex(5)]
        public bool Mandatory { get; set; }

        [FieldIndex(6)]
        public int Type { get; set; }

        [FieldIndex(7)]
        public string Keylist { get; set; }

        [FieldIndex(8)]
        public string Value { get; set; }

        [FieldIndex(9)]
        public int? UserFieldLedgerId { get; set; }

        /// <summary>
        /// CoreAccount.UserFields holds these values. If this back-reference were serialized, the
        /// JSON for an account would lead to its values and from them back to the account.
        /// </summary>
        [JsonIgnore]
        public virtual CoreAccount Account { get; set; }

        [JsonIgnore]
        public virtual UserfieldDefinition UserFieldDefinition { get; set; }


    }
}
