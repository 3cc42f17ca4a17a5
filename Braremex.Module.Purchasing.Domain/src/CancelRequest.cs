/*
 * Pairs the id of a document to cancel with the comment to record against it.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using Braremex.Domain.Accounting;

    public class CancelRequest
    {
        public int DocumentId { get; set; }

        public Comment Comment { get; set; }
    }
}
