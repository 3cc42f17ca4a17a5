/*
 * Holds a budget record. Id is declared first but tagged FieldIndex 4, so declaration order and
 * index differ: Code is 0 and Id is 4.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class Budget
    {
        [FieldIndex(4)]
        public int Id { get; set; }
        [FieldIndex(0)]
        public string Code { get; set; }
        [FieldIndex(1)]
        public string Title { get; set; }
        [FieldIndex(2)]
        public int AccessLevel { get; set; }
        [FieldIndex(3)]
        public bool Transactional { get; set; }
    }
}
