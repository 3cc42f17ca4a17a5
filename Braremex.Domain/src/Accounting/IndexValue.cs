using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    /// <summary>
    /// One allowed value of an index, linked to the index by IndexCode rather than by Id.
    /// </summary>
    public class IndexValue
    {
        #region FieldIndex 0

        /// <summary>
        /// Gets or sets the indexvalue identifier.
        /// </summary>
        /// <value>
        /// The indexvalue identifier.
        /// </value>
        [FieldIndex(0)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the index Code.
        /// </summary>
        /// <value>
        /// The indexvalue Code.
        /// </value>
        [FieldIndex(1)]
        public string IndexCode { get; set; }

        /// <summary>
        /// Gets or sets the index value.
        /// </summary>
        /// <value>
        /// The index value.
        /// </value>
        [FieldIndex(2)]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the index valuetitle.
        /// </summary>
        /// <value>
        /// The index valuetitle.
        /// </value>
        [FieldIndex(3)]
        public string Title { get; set; }

        #endregion
    }
}
