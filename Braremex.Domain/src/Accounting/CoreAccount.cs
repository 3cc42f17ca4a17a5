/*
 * Holds a ledger account with its code, type, currency, access level and role fields, plus a list
 * of user field values. Two flags, UseExternalAllocation and InputAllowed, are stored as Y/N
 * strings in backing properties tagged 8 and 11, and those strings are kept out of JSON. The bool
 * properties convert in both directions and are what JSON reads and writes.
 */
using Braremex.Domain.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Braremex.Domain.Accounting
{
    public class CoreAccount
    {

        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string LedgerCode { get; set; }

        [FieldIndex(2)]
        public string Code { get; set; }

        [FieldIndex(3)]
        public int LedgerId { get; set; }

        [FieldIndex(4)]
        public string Title { get; set; }

        [FieldIndex(5)]
        public string Type { get; set; }

        [FieldIndex(6)]
        public int LastAllocationNumber { get; set; }

        [FieldIndex(7)]
        public string DetailStatus { get; set; }

        [JsonIgnore]
        [FieldIndex(8)]
        public string ExternalAllocationBacking { get; private set; } = "N";

        public bool UseExternalAllocation
        {
            get
            {
                // Only an exact "Y" counts as true, so a null or lowercase backing value reads
                // false. The default "N" makes a new account read false.
                return ExternalAllocationBacking == "Y";
            }

            set
            {
                ExternalAllocationBacking = value ? "Y" : "N";
            }
        }

        [FieldIndex(9)]
        public string CurrencyCode { get; set; }

        [FieldIndex(10)]
        public int AccessLevel { get; set; }

        [JsonIgnore]
        [FieldIndex(11)]
        public string InputAllowedBacking { get; private set; } = "N";

        public bool InputAllowed
        {
            get
            {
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


        /// <summary>
        /// After index 11 the role fields jump to FieldIndex 40 to 42, so this class uses no
        /// position from 12 to 39.
        /// </summary>
        [FieldIndex(40)]
        public string RoleView { get; set; }

        [FieldIndex(41)]
        public string RoleModify { get; set; }

        [FieldIndex(42)]
        public string RolePost { get; set; }

        /// <summary>
        /// UserFields has no initializer, so it stays null until assigned, unlike
        /// AccountingDocument.DetailLines.
        /// </summary>
        public List<AccountUserfieldValue> UserFields { get; set; }
    }
}
