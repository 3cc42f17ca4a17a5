/*
 * Holds an integer value and adjustment for a keyed numeric parameter in a named database.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain
{
    public class NumericParameter
    {
        public NumericParameters Key { get; set; }

        public string Database { get; set; }

        public int Value { get; set; }

        public int Adjustment { get; set; }
    }
}
