/*
 * Asks for a document to be accepted or rejected, with a key list entry as the reason.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Headers;

    public class QuickAuthRequest
    {
        public AuthorisationTypes Type { get; set; }

        public int DocumentId { get; set; }

        public KeyListKeyHeader Reason { get; set; }
    }
}
