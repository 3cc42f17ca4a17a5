/*
 * Links a ledger to a user field by their identifiers, with a position and a mandatory flag.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class LedgerUserfieldDefinition
    {
        [FieldIndex(0)]
        public int LedgerId { get; set; }

        [FieldIndex(1)]
        public int UserFieldId { get; set; }

        /// <summary>
        /// Position is a short, so values above 32767 do not fit.
        /// </summary>
        [FieldIndex(2)]
        public short Position { get; set; }
        
        [FieldIndex(3)]
        public bool IsMandatory { get; set; }
    }
}
