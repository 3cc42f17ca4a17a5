/*
 * Names source and target document types and a supplier location code.
 */
namespace Braremex.Domain
{
    public class DetailProgressionOptions
    {
        public string SourceDocumentType { get; set; }

        public string TargetDocumentType { get; set; }

        public string SupplierLocationCode { get; set; }
    }
}
