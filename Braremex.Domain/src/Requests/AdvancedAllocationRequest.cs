/*
 * Lists allocation values to apply, with the document types to use for currency and allocation
 * write-offs.
 */
using System.Collections.Generic;

namespace Braremex.Domain.Requests
{
    public class AdvancedAllocationRequest
    {
        public List<AllocationValue> AllocationValues { get; set; }

        public string CurrencyWriteOffDocumentType { get; set; }

        public string AllocationWriteOffDocumentType { get; set; }
    }
}
