/*
 * Holds a budget profile's code, title and entry mode. Id has no FieldIndex tag, so Code takes
 * position 0.
 */
using Braremex.Domain.Attributes;

namespace Braremex.Domain.Accounting
{
    public class BudgetProfile
    {
        public int Id { get; set; }

        [FieldIndex(0)]
        public string Code { get; set; }

        [FieldIndex(1)]
        public string Title { get; set; }

        [FieldIndex(2)]
        public string EntryMode { get; set; }

    }
}
