/*
 * A header for one key within a key list. Its value can be held as an optional integer, an
 * optional decimal or text.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers
{
    public class KeyListKeyHeader : GenericHeader
    {
        public string KeyListCode { get; set; }

        public int? IntegerValue { get; set; }

        public decimal? DecimalValue { get; set; }

        public string TextValue { get; set; }
    }
}
