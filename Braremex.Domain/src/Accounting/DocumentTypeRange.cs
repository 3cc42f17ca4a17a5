using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Numbering range for a document type; only Id, AccessLevel and the three numbers are mapped
    /// to columns.
    /// </summary>
    public class DocumentTypeRange
    {
        #region FieldIndex 0

        /// <summary>
        /// Gets or sets the document type identifier.
        /// </summary>
        /// <value>
        /// The document type identifier.
        /// </value>
        [FieldIndex(0)]
        public int Id { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets the document type.
        /// </summary>
        /// <value>
        /// The document type.
        /// </value>
        public string DocumentType { get; set; }

        /// <summary>
        /// Gets or sets the range type.
        /// </summary>
        /// <value>
        /// The range type.
        /// </value>
        public string RangeType { get; set; }

        /// <summary>
        /// Gets or sets the detail status.
        /// </summary>
        /// <value>
        /// The detail status.
        /// </value>
        public string DetailStatus { get; set; }

        /// <summary>
        /// Gets or sets the currency code.
        /// </summary>
        /// <value>
        /// The currency code.
        /// </value>
        public string CurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets the access level.
        /// </summary>
        /// <value>
        /// The access level.
        /// </value>
        [FieldIndex(1)]
        public int AccessLevel { get; set; }

        /// <summary>
        /// Gets or sets the first number.
        /// </summary>
        /// <value>
        /// The first number.
        /// </value>
        [FieldIndex(2)]
        public int FirstNumber { get; set; }

        /// <summary>
        /// Gets or sets the next number.
        /// </summary>
        /// <value>
        /// The next number.
        /// </value>
        [FieldIndex(3)]
        public int NextNumber { get; set; }

        /// <summary>
        /// Gets or sets the last number.
        /// </summary>
        /// <value>
        /// The last number.
        /// </value>
        [FieldIndex(4)]
        public int LastNumber { get; set; }
                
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
