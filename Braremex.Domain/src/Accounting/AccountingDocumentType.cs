using Braremex.Domain.Attributes;
using Braremex.Domain.Common;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Document type settings; yes/no flags are stored as "Y"/"N" letters, except AutoPrintUdi,
    /// which is stored as a number.
    /// </summary>
    public class AccountingDocumentType : IDocumentType
    {
        /// <summary>
        /// Gets or sets the document type identifier.
        /// </summary>
        /// <value>
        /// The document type identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the document type code.
        /// </summary>
        /// <value>
        /// The Document Type code.
        /// </value>
        [FieldIndex(0)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the access level.
        /// </summary>
        /// <value>
        /// The access level.
        /// </value>
        [FieldIndex(1)]
        public int AccessLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [calculate discounts].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [calculate discounts]; otherwise, <c>false</c>.
        /// </value>
        public bool CalculateDiscounts
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.CalculateDiscountsBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N" to the backing column.
                this.CalculateDiscountsBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the calculate discount.
        /// </summary>
        /// <value>
        /// The calculate discount backing.
        /// </value>
        [JsonIgnore]
        [FieldIndex(2)]
        public string CalculateDiscountsBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets the currency code.
        /// </summary>
        /// <value>
        /// The Currency code.
        /// </value>
        [FieldIndex(3)]
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets the initial detail status.
        /// </summary>
        /// <value>
        /// The initial detail status.
        /// </value>
        [FieldIndex(4)]
        public string InitialDetailStatus { get; set; }

        /// <summary>
        /// Gets or sets the document count.
        /// </summary>
        /// <value>
        /// The document count.
        /// </value>
        [FieldIndex(5)]
        public int DocumentCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [input allowed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [input allowed]; otherwise, <c>false</c>.
        /// </value>
        public bool InputAllowed
        {
            // Only an exact "Y" is true, so a new type starts with input not allowed.
            get
            {
                return this.InputAllowedBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N" to the backing column.
                this.InputAllowedBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the input allowed backing.
        /// </summary>
        /// <value>
        /// The input allowed backing.
        /// </value>
        [JsonIgnore]
        [FieldIndex(6)]
        public string InputAllowedBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets the range type.
        /// </summary>
        /// <value>
        /// The range type.
        /// </value>
        [FieldIndex(7)]
        public string RangeType { get; set; }

        /// <summary>
        /// Gets or sets the register posting option.
        /// </summary>
        /// <value>
        /// The register posting option.
        /// </value>
        [FieldIndex(8)]
        public short RegisterPostingOption { get; set; }

        /// <summary>
        /// Gets or sets the type of the reversal.
        /// </summary>
        /// <value>
        /// The type of the reversal.
        /// </value>
        [FieldIndex(9)]
        public string ReversalType { get; set; }

        /// <summary>
        /// Gets or sets the reversal n.
        /// </summary>
        /// <value>
        /// The reversal n.
        /// </value>
        [FieldIndex(10)]
        public int ReversalN { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [record turnover].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [record turnover]; otherwise, <c>false</c>.
        /// </value>
        public bool RecordTurnover
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.RecordTurnoverBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N" to the backing column.
                this.RecordTurnoverBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the record turnover backing.
        /// </summary>
        /// <value>
        /// The record turnover backing.
        /// </value>
        [JsonIgnore]
        [FieldIndex(11)]
        public string RecordTurnoverBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [FieldIndex(12)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the register form.
        /// </summary>
        /// <value>
        /// The register form.
        /// </value>
        [FieldIndex(13)]
        public string RegisterForm { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic print udi].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic print udi]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoPrintUdi
        {
            // Numeric flag, unlike the letter flags: any non-zero value reads as true, so 2 and -1
            // both count as set.
            get
            {
                // A stored 2 reads as true, but writing true stores 1, so a round trip changes 2
                // into 1.
                return AutoPrintUdiBacking != 0;
            }
            set
            {
                // Writes only 1 or 0; the backing setter is public, so other values can still
                // arrive directly.
                AutoPrintUdiBacking = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets the automatic print udi backing.
        /// </summary>
        /// <value>
        /// The automatic print udi backing.
        /// </value>
        [FieldIndex(14)]
        [JsonIgnore]
        public int AutoPrintUdiBacking { get; set; }

        /// <summary>
        /// Gets or sets the input form.
        /// </summary>
        /// <value>
        /// The input form.
        /// </value>
        [FieldIndex(15)]
        public string InputForm { get; set; }

        /// <summary>
        /// Gets or sets the output form.
        /// </summary>
        /// <value>
        /// The output form.
        /// </value>
        [FieldIndex(16)]
        public string OutputForm { get; set; }

        /// <summary>
        /// Gets or sets the minimum balance check.
        /// </summary>
        /// <value>
        /// The minimum balance check.
        /// </value>
        [FieldIndex(23)]
        public byte MinimumBalanceCheckType { get; set; }

        /// <summary>
        /// Gets or sets the maximum balance check.
        /// </summary>
        /// <value>
        /// The maximum balance check.
        /// </value>
        [FieldIndex(24)]
        public byte MaximumBalanceCheckType { get; set; }

        /// <summary>
        /// Gets or sets the comment identifier.
        /// </summary>
        /// <value>
        /// The comment identifier.
        /// </value>
        [JsonIgnore]
        public int CommentId { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public Comment Comment { get; set; }
    }
}
