/*
 * Holds a string value for a keyed parameter in a named database.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain
{
    public class StringParameter
    {
        public StringParameters Key { get; set; }

        public string Database { get; set; }

        public string Value { get; set; }
    }
}
