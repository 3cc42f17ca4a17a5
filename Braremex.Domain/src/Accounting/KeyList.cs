/*
 * Holds a key list's code, title and hierarchical flag, tagged with FieldIndex positions 0 to 2.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class KeyList
    {
        [FieldIndex(0)]
        public string Code { get; set; }

        [FieldIndex(1)]
        public string Title { get; set; }

        [FieldIndex(2)]
        public bool IsHierarchical { get; set; }
    }
}
