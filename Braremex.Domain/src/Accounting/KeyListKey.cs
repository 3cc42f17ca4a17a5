/*
 * Holds one key of a key list, with optional integer, decimal and text values, an optional company
 * and a parent link through ParentNodeId.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class KeyListKey
    {
        [FieldIndex(0)]
        public string KeyListCode { get; set; }

        [FieldIndex(1)]
        public string Code { get; set; }

        [FieldIndex(2)]
        public string Title { get; set; }

        [FieldIndex(3)]
        public int? IntegerValue { get; set; }

        [FieldIndex(4)]
        public decimal? DecimalValue { get; set; }

        [FieldIndex(5)]
        public string TextValue { get; set; }

        [FieldIndex(6)]
        public int? CompanyId { get; set; }

        /// <summary>
        /// Id sits at FieldIndex 7, after the code and value fields, not at 0.
        /// </summary>
        [FieldIndex(7)]
        public int Id { get; set; }

        /// <summary>
        /// ParentNodeId and IsFolder carry no FieldIndex tag.
        /// </summary>
        public int? ParentNodeId { get; set; }

        public bool IsFolder { get; set; }
    }
}
