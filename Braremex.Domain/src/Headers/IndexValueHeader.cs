/*
 * Adds an index Value to the generic header fields.
 */
using Braremex.Domain.Common;

namespace Braremex.Domain.Headers {
   public class IndexValueHeader : GenericHeader{
        public string Value { get; set; }
    }
}
