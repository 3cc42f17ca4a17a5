using System;
using Braremex.Domain.Attributes;
using Newtonsoft.Json;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Interim Document
    /// </summary>
    public class InterimDocument
    {
        #region Properties

        /// <summary>
        /// Gets or sets the document identifier.
        /// </summary>
        /// <value>
        /// The document identifier.
        /// </value>
        [FieldIndex(0)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the type of the document.
        /// </summary>
        /// <value>
        /// The document type.
        /// </value>
        [FieldIndex(1)]
        public string DocumentType { get; set; }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        /// <value>
        /// The document number.
        /// </value>
        [FieldIndex(2)]
        public int DocumentNumber { get; set; }

        /// <summary>
        /// Gets or sets the document date.
        /// </summary>
        /// <value>
        /// The document date.
        /// </value>
        [FieldIndex(3)]
        public DateTime DocumentDate { get; set; }

        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        [FieldIndex(4)]
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the authuser.
        /// </summary>
        /// <value>
        /// The authuser.
        /// </value>
        [FieldIndex(5)]
        public string AuthUser { get; set; }

        /// <summary>
        /// Gets or sets the document authstatus.
        /// </summary>
        /// <value>
        /// The document authstatus.
        /// </value>
        [FieldIndex(6)]
        public string AuthStatus { get; set; }

        /// <summary>
        /// Gets or sets the document information.
        /// </summary>
        /// <value>
        /// The document information.
        /// </value>
        [FieldIndex(7)]
        public string Information { get; set; }

        /// <summary>
        /// Gets or sets the accounting document identifier.
        /// </summary>
        /// <value>
        /// The accounting document identifier.
        /// </value>
        [FieldIndex(8)]
        public int AccountingDocumentId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is closed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is closed; otherwise, <c>false</c>.
        /// </value>
        [FieldIndex(9)]
        public bool IsClosed { get; set; }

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

        /// <summary>
        /// Gets or sets the nominal identifier.
        /// </summary>
        /// <value>
        /// The nominal identifier.
        /// </value>
        [FieldIndex(11)]
        public int NominalId { get; set; }

        /// <summary>
        /// Gets or sets the account identifier.
        /// </summary>
        /// <value>
        /// The account identifier.
        /// </value>
        [FieldIndex(12)]
        public int AccountId { get; set; }

        #endregion
    }
}
