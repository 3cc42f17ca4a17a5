/*
 * Extends list loading options with a period load mode, a code-only flag and a search term.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain
{
    public class PeriodLoadOptions : LoadOptions
    {
        public PeriodLoadMode Mode { get; set; }

        public bool CodeOnly { get; set; }

        public string SearchTerm { get; set; }
    }
}
