/*
 * Places one userfield in a set through the integer SetId and UserFieldId, with a mandatory flag
 * and a one-byte visibility value, at FieldIndex 0 to 4.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
	public class UserfieldSetEntry
	{
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public int SetId { get; set; }

        [FieldIndex(2)]
        public int UserFieldId { get; set; }

        [FieldIndex(3)]
        public bool IsMandatory { get; set; }

        [FieldIndex(4)]
        public byte Visibility { get; set; }        
    }
}
