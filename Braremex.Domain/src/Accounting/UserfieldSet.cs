/*
 * Names and describes one userfield set, identified by an integer Id at FieldIndex 0.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
	public class UserfieldSet
	{
        [FieldIndex(0)]
        public int Id { get; set; }

        [FieldIndex(1)]
        public string Name { get; set; }

        [FieldIndex(2)]
        public string Description { get; set; }
    }
}
