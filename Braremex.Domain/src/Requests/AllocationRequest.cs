/*
 * Pairs a document selection criteria string with nominal and account codes.
 */
namespace Braremex.Domain.Requests
{
    public class AllocationRequest
    {
        public string DocumentSelectionCriteria { get; set; }

        public string NominalCode { get; set; }

        public string AccountCode { get; set; }
    }
}
