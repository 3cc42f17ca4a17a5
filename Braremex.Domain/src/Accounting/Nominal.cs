/*
 * Describes a nominal account: its code, title, ledger, access level, type, currency, balance
 * limits, ten analysis strings, role names, and links to a comment and a user field set.
 * FieldIndex values run from 0 to 33 with 28 unused; CommentId and Comment have none. InputAllowed
 * and ExternalAllocation are each stored as a "Y"/"N" string in a backing property. That backing
 * property holds the FieldIndex and is hidden from JSON, so JSON sees only the bool wrapper.
 */
using Newtonsoft.Json;
using System;

namespace Braremex.Domain.Accounting
{
    public class Nominal
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public string Code { get; set; }
        [Attributes.FieldIndex(2)]
        public string Title { get; set; }
        [Attributes.FieldIndex(3)]
        public string LedgerCode { get; set; }
        [Attributes.FieldIndex(4)]
        public int? LedgerId { get; set; }
        [Attributes.FieldIndex(5)]
        public int AccessLevel { get; set; }
        /// <summary>
        /// Defaults to "N", so a new Nominal reports InputAllowed as false; the private setter
        /// means outside code changes it only through InputAllowed.
        /// </summary>
        [Attributes.FieldIndex(6)]
        [JsonIgnore]
        public string InputAllowedBacking { get; private set; } = "N";
        public bool InputAllowed
        {
            get
            {
                // Exact, case-sensitive match: "Y" gives true, while "N", "y", null or any other
                // text gives false.
                return InputAllowedBacking == "Y";
            }

            set
            {
                InputAllowedBacking = value ? "Y" : "N";
            }
        }
        [Attributes.FieldIndex(7)]
        public string Type { get; set; }
        [Attributes.FieldIndex(8)]
        public int LastAllocationNumber { get; set; }
        [Attributes.FieldIndex(9)]
        public string DetailStatus { get; set; }
        /// <summary>
        /// Same Y/N pattern as InputAllowedBacking; the default "N" reads as ExternalAllocation
        /// false.
        /// </summary>
        [Attributes.FieldIndex(10)]
        [JsonIgnore]
        public string ExternalAllocationBacking { get; private set; } = "N";
        public bool ExternalAllocation
        {
            get
            {
                return ExternalAllocationBacking == "Y";
            }

            set
            {
                ExternalAllocationBacking = value ? "Y" : "N";
            }
        }
        [Attributes.FieldIndex(11)]
        public string ShowUserValue { get; set; }
        [Attributes.FieldIndex(12)]
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Unlike the two flags above, this is a plain bool with its own FieldIndex and no Y/N
        /// string behind it.
        /// </summary>
        [Attributes.FieldIndex(13)]
        public bool UseBalanceCheck { get; set; }
        [Attributes.FieldIndex(14)]
        public decimal MinimumBalance { get; set; }
        [Attributes.FieldIndex(15)]
        public decimal MaximumBalance { get; set; }
        [Attributes.FieldIndex(16)]
        public string CompanyCode { get; set; }
        [Attributes.FieldIndex(17)]
        public string Analysis1 { get; set; }
        [Attributes.FieldIndex(18)]
        public string Analysis2 { get; set; }
        [Attributes.FieldIndex(19)]
        public string Analysis3 { get; set; }
        [Attributes.FieldIndex(20)]
        public string Analysis4 { get; set; }
        [Attributes.FieldIndex(21)]
        public string Analysis5 { get; set; }
        [Attributes.FieldIndex(22)]
        public string Analysis6 { get; set; }
        [Attributes.FieldIndex(23)]
        public string Analysis7 { get; set; }
        [Attributes.FieldIndex(24)]
        public string Analysis8 { get; set; }
        [Attributes.FieldIndex(25)]
        public string Analysis9 { get; set; }
        [Attributes.FieldIndex(26)]
        public string Analysis10 { get; set; }
        [Attributes.FieldIndex(27)]
        public string Profile { get; set; }
        /// <summary>
        /// Nullable and hidden from JSON, so a nominal may have no comment and JSON carries the
        /// Comment object rather than its id.
        /// </summary>
        [JsonIgnore]
        public int? CommentId { get; set; }
        public Comment Comment { get; set; }
        [Attributes.FieldIndex(29)]
        public string RoleView { get; set; }
        [Attributes.FieldIndex(30)]
        public string RoleModify { get; set; }
        [Attributes.FieldIndex(31)]
        public string RoleAddLedger { get; set; }
        [Attributes.FieldIndex(32)]
        public string RolePost { get; set; }
        [Attributes.FieldIndex(33)]
        public int? UserFieldSetId { get; set; }
    }
}
