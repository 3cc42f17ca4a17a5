using System;
using System.Linq;
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Ledger settings; Id is mapped to column 18, not column 0, and column 7 is claimed by
    /// AccountRange.
    /// </summary>
    public class Ledger
    {
        #region FieldIndex 18
        /// <summary>
        /// Gets or sets the ledger identifier.
        /// </summary>
        /// <value>
        /// The ledger identifier.
        /// </value>
        [FieldIndex(18)]
        public int Id { get; set; }
        #endregion

        #region FieldIndex 0
        /// <summary>
        /// Gets or sets the ledger name.
        /// </summary>
        /// <value>
        /// The name of the ledger.
        /// </value>
        [FieldIndex(0)]
        public string Code { get; set; }
        #endregion

        #region FieldIndex 1
        /// <summary>
        /// Gets or sets the ledger title.
        /// </summary>
        /// <value>
        /// The ledger title.
        /// </value>
        [FieldIndex(1)]
        public string Title { get; set; }
        #endregion

        #region FieldIndex 2
        /// <summary>
        /// Gets or sets the ledger type.
        /// </summary>
        /// <value>
        /// The ledger type.
        /// </value>
        [FieldIndex(2)]
        public string Type { get; set; }
        #endregion

        #region FieldIndex 3
        /// <summary>
        /// Gets or sets the nominal code.
        /// </summary>
        /// <value>
        /// The nominal code.
        /// </value>
        [FieldIndex(3)]
        public string NominalCode { get; set; }
        #endregion

        #region FieldIndex 4
        /// <summary>
        /// Gets or sets the account level.
        /// </summary>
        /// <value>
        /// The account level.
        /// </value>
        [FieldIndex(4)]
        public int AccessLevel { get; set; }
        #endregion

        #region FieldIndex 6

        /// <summary>
        /// Gets or sets a value indicating whether [input allowed].
        /// </summary>
        /// <value>
        /// <c>true</c> if [input allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool InputAllowed
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.InputAllowedBacking == "Y";
            }
            // Writes "Y" or "N" to the backing column.
            set
            {
                this.InputAllowedBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Hidden from JSON; clients see only the InputAllowed bool.
        /// </summary>
        [JsonIgnore]
        [FieldIndex(6)]
        public string InputAllowedBacking { get; private set; } = "N";
        #endregion

        #region FieldIndex 7

        /// <summary>
        /// Gets or sets the comment identifier.
        /// </summary>
        /// <value>
        /// The comment identifier.
        /// </value>
        [JsonIgnore]
        public int? CommentId { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public Comment Comment { get; set; }
        #endregion

        #region FieldIndex 25
        /// <summary>
        /// Gets or sets the role view.
        /// </summary>
        /// <value>
        /// The role view.
        /// </value>
        [FieldIndex(25)]
        public string RoleView { get; set; }
        #endregion
        #region FieldIndex 26
        /// <summary>
        /// Gets or sets the role modify.
        /// </summary>
        /// <value>
        /// The role modify.
        /// </value>
        [FieldIndex(26)]
        public string RoleModify { get; set; }
        #endregion
        #region FieldIndex 29
        /// <summary>
        /// Gets or sets the role post.
        /// </summary>
        /// <value>
        /// The role post.
        /// </value>
        [FieldIndex(29)]
        public string RolePost { get; set; }
        #endregion
        #region FieldIndex 5
        /// <summary>
        /// Gets or sets the detail status.
        /// </summary>
        /// <value>
        /// The detail status.
        /// </value>
        [FieldIndex(5)]
        public string DetailStatus { get; set; }

        #endregion
        #region FieldIndex 27
        /// <summary>
        /// Gets or sets the role view account.
        /// </summary>
        /// <value>
        /// The role view account.
        /// </value>
        [FieldIndex(27)]
        public string RoleViewAccount { get; set; }
        #endregion

        #region FieldIndex 28
        /// <summary>
        /// Gets or sets the role modify account.
        /// </summary>
        /// <value>
        /// The role modify account.
        /// </value>
        [FieldIndex(28)]
        public string RoleModifyAccount { get; set; }
        #endregion
        #region FieldIndex 19
        /// <summary>
        /// Gets or sets the due date calculation mode.
        /// </summary>
        /// <value>
        /// The due date calculation mode.
        /// </value>
        [FieldIndex(19)]
        public int DueDateCalculationMode { get; set; }
        #endregion

        #region FieldIndex 7
        /// <summary>
        /// Gets or sets the account range.
        /// </summary>
        /// <value>
        /// The account range.
        /// </value>
        [FieldIndex(7)]
        public string AccountRange { get; set; }

        #endregion

        #region FieldIndex 8
        /// <summary>
        /// Gets or sets from account code.
        /// </summary>
        /// <value>
        /// From account code.
        /// </value>
        [FieldIndex(8)]
        public string FromAccount { get; set; }

        #endregion
        #region FieldIndex 9
        /// <summary>
        /// Gets or sets to account code.
        /// </summary>
        /// <value>
        /// To account code.
        /// </value>
        [FieldIndex(9)]
        public string ToAccount { get; set; }

        #endregion
        #region FieldIndex 10
        /// <summary>
        /// Gets or sets the vat default country code.
        /// </summary>
        /// <value>
        /// The vat default country code.
        /// </value>
        [FieldIndex(10)]
        public string VatDefaultCountryCode { get; set; }

        #endregion
        #region FieldIndex 11
        /// <summary>
        /// Gets or sets the address format.
        /// </summary>
        /// <value>
        /// The address format.
        /// </value>
        [FieldIndex(11)]
        public string AddressFormat { get; set; }

        #endregion
        #region FieldIndex 12

        /// <summary>
        /// Gets or sets the update count.
        /// </summary>
        /// <value>
        /// The update count.
        /// </value>
        [FieldIndex(12)]
        public int UpdateCount { get; set; }
        #endregion

        #region FieldIndex 13
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Ledger"/> is externally allocated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if externally allocated; otherwise, <c>false</c>.
        /// </value>
        public bool IsExternallyAllocated
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.IsExternallyAllocatedBacking == "Y";
            }
            // Writes "Y" or "N" to the backing column.
            set
            {
                this.IsExternallyAllocatedBacking = value ? "Y" : "N";
            }
        }
        /// <summary>
        /// Hidden from JSON; clients see only the IsExternallyAllocated bool.
        /// </summary>
        [JsonIgnore]
        [FieldIndex(13)]
        public string IsExternallyAllocatedBacking { get; private set; } = "N";
        #endregion

        #region FieldIndex 14
        /// <summary>
        /// Gets or sets the write off limit.
        /// </summary>
        /// <value>
        /// The write off limit.
        /// </value>
        [FieldIndex(14)]
        public decimal WriteOffLimit { get; set; }
        #endregion

        #region FieldIndex 15
        /// <summary>
        /// Gets or sets the write off document type.
        /// </summary>
        /// <value>
        /// The write off document type.
        /// </value>
        [FieldIndex(15)]
        public string WriteOffDocumentType { get; set; }
        #endregion

        #region FieldIndex 16
        /// <summary>
        /// Gets or sets the currency difference document type.
        /// </summary>
        /// <value>
        /// The currency difference document type.
        /// </value>
        [FieldIndex(16)]
        public string CurrencyDifferenceDocumentType { get; set; }
        #endregion

        #region FieldIndex 17
        /// <summary>
        /// Gets or sets a value indicating whether [uses advanced search].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [uses advanced search]; otherwise, <c>false</c>.
        /// </value>
        public bool UsesAdvancedSearch
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.UsesAdvancedSearchBacking == "Y";
            }
            // Writes "Y" or "N" to the backing column.
            set
            {
                this.UsesAdvancedSearchBacking = value ? "Y" : "N";
            }
        }
        /// <summary>
        /// Hidden from JSON; clients see only the UsesAdvancedSearch bool.
        /// </summary>
        [JsonIgnore]
        [FieldIndex(17)]
        public string UsesAdvancedSearchBacking { get; private set; } = "N";
        #endregion

        #region FieldIndex 21
        /// <summary>
        /// Gets or sets the validation.
        /// </summary>
        /// <value>
        /// The validation.
        /// </value>
        [FieldIndex(21)]
        public string Validation { get; set; }
        #endregion

        #region FieldIndex 22
        /// <summary>
        /// Gets or sets the account default tab.
        /// </summary>
        /// <value>
        /// The account default tab.
        /// </value>
        [FieldIndex(22)]
        public string AccountDefaultTab { get; set; }
        #endregion

        #region FieldIndex 23
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Ledger"/> is bank details required.
        /// </summary>
        /// <value>
        ///   <c>true</c> if bank details required; otherwise, <c>false</c>.
        /// </value>
        [FieldIndex(23)]
        public bool BankDetailsRequired { get; set; }
        #endregion

        #region FieldIndex 24
        /// <summary>
        /// Gets or sets a value indicating whether [payment terms required].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [payment terms required]; otherwise, <c>false</c>.
        /// </value>
        [FieldIndex(24)]
        public bool PaymentTermsRequired { get; set; }
        #endregion
    }
}
