/*
 * Holds a progression count for one supplier code and document type.
 */
namespace Braremex.Domain
{
    public class SupplierProgressionCount
    {
        public string DocumentType { get; set; }

        public string SupplierCode { get; set; }

        public int ProgressionCount { get; set; }
    }
}
