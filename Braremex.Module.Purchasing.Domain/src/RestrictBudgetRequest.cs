/*
 * Carries a document type string and a status string as one request.
 */
namespace Braremex.Module.Purchasing.Domain
{
    public class RestrictBudgetRequest
    {
        public string Type { get; set; }

        public string Status { get; set; }
    }
}
