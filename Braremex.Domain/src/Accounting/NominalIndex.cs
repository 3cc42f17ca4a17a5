/*
 * Pairs a nominal code with an index code, its value and the index title, keyed by Id; CompanyCode
 * is the only property without a FieldIndex.
 */
namespace Braremex.Domain.Accounting
{
    public class NominalIndex
    {
        [Attributes.FieldIndex(0)]
        public int Id { get; set; }
        [Attributes.FieldIndex(1)]
        public string NominalCode { get; set; }
        [Attributes.FieldIndex(2)]
        public string IndexCode { get; set; }
        [Attributes.FieldIndex(3)]
        public string Value { get; set; }
        [Attributes.FieldIndex(4)]
        public string IndexTitle { get; set; }
        public string CompanyCode { get; set; }
    }
}
