using System;
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// Interim Document Detail
    /// </summary>
    public class InterimDocumentDetail
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [FieldIndex(0)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the detail document identifier.
        /// </summary>
        /// <value>
        /// The detail document identifier.
        /// </value>
        [FieldIndex(1)]
        public int DocumentId { get; set; }

        /// <summary>
        /// Gets or sets the detail date.
        /// </summary>
        /// <value>
        /// The detail date.
        /// </value>
        [FieldIndex(2)]
        public DateTime DetailDate { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the detail account.
        /// </summary>
        /// <value>
        /// The identifier of the detail account.
        /// </value>
        [FieldIndex(3)]
        public int AccountId { get; set; }

        /// <summary>
        /// Gets or sets the detail information1.
        /// </summary>
        /// <value>
        /// The detail information1.
        /// </value>
        [FieldIndex(4)]
        public string Information1 { get; set; }

        /// <summary>
        /// Gets or sets the detail information2.
        /// </summary>
        /// <value>
        /// The detail information2.
        /// </value>
        [FieldIndex(5)]
        public string Information2 { get; set; }

        /// <summary>
        /// Gets or sets the detail information3.
        /// </summary>
        /// <value>
        /// The detail information3.
        /// </value>
        [FieldIndex(6)]
        public string Information3 { get; set; }

        /// <summary>
        /// Gets or sets the detail information4.
        /// </summary>
        /// <value>
        /// The detail information4.
        /// </value>
        [FieldIndex(7)]
        public string Information4 { get; set; }

        /// <summary>
        /// Gets or sets the detail quantity.
        /// </summary>
        /// <value>
        /// The detail quantity.
        /// </value>
        [FieldIndex(8)]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Gets or sets the detail item value.
        /// </summary>
        /// <value>
        /// The detail item value.
        /// </value>
        [FieldIndex(9)]
        public decimal ItemValue { get; set; }

        /// <summary>
        /// Gets or sets the detail vat rate.
        /// </summary>
        /// <value>
        /// The detail vat rate.
        /// </value>
        [FieldIndex(10)]
        public decimal VatRate { get; set; }

        /// <summary>
        /// Gets or sets the detail line type.
        /// </summary>
        /// <value>
        /// The detail line type.
        /// </value>
        [FieldIndex(11)]
        public int LineType { get; set; }

        /// <summary>
        /// Gets or sets the detail comment identifier.
        /// </summary>
        /// <value>
        /// The detail comment identifier.
        /// </value>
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
        [FieldIndex(13)]
        public int NominalId { get; set; }

        /// <summary>
        /// Gets or sets the detail tax type.
        /// </summary>
        /// <value>
        /// The detail tax type.
        /// </value>
        [FieldIndex(14)]
        public string TaxType { get; set; }
    }
}
