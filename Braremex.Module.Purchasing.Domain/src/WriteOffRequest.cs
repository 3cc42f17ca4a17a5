/*
 * Names a document and the detail lines to write off. Each line is identified by both its document
 * id and its detail id.
 */
namespace Braremex.Module.Purchasing.Domain
{
    using System.Collections.Generic;

    using Braremex.Domain.Accounting;

    public class WriteOffDetails
    {
        public int DocumentId { get; set; }

        public int DetailId { get; set; }
    }

    public class WriteOffRequest
    {
        public PurchasingDocument Document { get; set; }

        public List<WriteOffDetails> Details { get; set; }
    }
}
