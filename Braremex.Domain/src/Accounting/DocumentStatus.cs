using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Document status
    /// </summary>
    public class DocumentStatus
    {
        /// <summary>
        /// Gtes or sets the document status code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        [FieldIndex(0)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the document status title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [FieldIndex(1)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [set detail status].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [set detail status]; otherwise, <c>false</c>.
        /// </value>
        public bool SetDetailStatus
        {
            // Only an exact "Y" reads as true; "N", lower case, empty or null all read as false.
            get
            {
                // The comparison is ordinal and case sensitive, so "y" from storage reads as
                // false.
                return this.SetDetailStatusBacking == "Y";
            }
            set
            {
                // Writes only "Y" or "N", so a round trip through the bool turns any other stored
                // code into "N".
                this.SetDetailStatusBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the set detail status backing.
        /// </summary>
        /// <value>
        /// The string backing for <see cref="SetDetailStatus"/>
        /// </value>
        [JsonIgnore]
        [FieldIndex(2)]
        public string SetDetailStatusBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets a value indicating whether [set document status mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [set document status mode]; otherwise, <c>false</c>.
        /// </value>
        public bool SetDocumentStatusMode
        {
            // Same letter-code rule as SetDetailStatus: only an exact "Y" is true.
            get
            {
                return this.SetDocumentStatusModeBacking == "Y";
            }
            set
            {
                // Writing through the bool replaces any stored letter with "Y" or "N".
                this.SetDocumentStatusModeBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// The set document status mode backing
        /// </summary>
        [JsonIgnore]
        [FieldIndex(3)]
        public string SetDocumentStatusModeBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets the linked detail status mode.
        /// </summary>
        /// <value>
        /// The linked detail status mode.
        /// </value>
        [FieldIndex(4)]
        public string LinkedDetailStatusMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic print].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [automatic print]; otherwise, <c>false</c>.
        /// </value>
        public bool AutoPrint
        {
            // Only an exact "Y" is true; anything else read from storage is false.
            get
            {
                return this.AutoPrintBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N"; the backing starts as "N", so a new status does not print
                // automatically.
                this.AutoPrintBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the automatic print backing.
        /// </summary>
        /// <value>
        /// The automatic print backing.
        /// </value>
        [JsonIgnore]
        [FieldIndex(5)]
        public string AutoPrintBacking { get; private set; } = "N";
        
        /// <summary>
        /// Gets or sets a value indicating whether [commit amount].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [commit amount]; otherwise, <c>false</c>.
        /// </value>
        public bool CommitAmount
        {
            // Only an exact "Y" is true; the backing defaults to "N".
            get
            {
                return this.CommitAmountBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N" to the backing column.
                this.CommitAmountBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the commit amount backing.
        /// </summary>
        /// <value>
        /// The commit amount backing.
        /// </value>
        [JsonIgnore]
        [FieldIndex(6)]
        public string CommitAmountBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DocumentStatus"/> is fixed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if fixed; otherwise, <c>false</c>.
        /// </value>
        public bool Fixed
        {
            // Only an exact "Y" is true; a new status starts as not fixed because the backing
            // defaults to "N".
            get
            {
                return this.FixedBacking == "Y";
            }
            set
            {
                // Writes "Y" or "N" to the backing column.
                this.FixedBacking = value ? "Y" : "N";
            }
        }

        /// <summary>
        /// Gets or sets the fixed backing.
        /// </summary>
        /// <value>
        /// The fixed backing.
        /// </value>
        [FieldIndex(7)]
        [JsonIgnore]
        public string FixedBacking { get; private set; } = "N";

        /// <summary>
        /// Gets or sets the advancement document type.
        /// </summary>
        /// <value>
        /// The advancement document type.
        /// </value>
        [FieldIndex(8)]
        public string AdvancementDocumentType { get; set; }

        /// <summary>
        /// Gets or sets the stock quantity update type.
        /// </summary>
        /// <value>
        /// The stock quantity update type.
        /// </value>
        [FieldIndex(9)]
        public string StockQuantityUpdateType { get; set; }

        /// <summary>
        /// Gets or sets the dispute returns.
        /// </summary>
        /// <value>
        /// The dispute returns.
        /// </value>
        [FieldIndex(10)]
        public string DisputeReturns { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [accrue value].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [accrue value]; otherwise, <c>false</c>.
        /// </value>
        [FieldIndex(11)]
        public bool AccrueValue { get; set; }
    }
}
