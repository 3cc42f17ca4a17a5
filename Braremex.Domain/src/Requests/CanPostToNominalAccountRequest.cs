/*
 * Asks whether a nominal and account code pair can be posted to for a company and database.
 */
namespace Braremex.Domain.Requests
{
    public class CanPostToNominalAccountRequest
    {
        public string NominalCode { get; set; }

        public string AccountCode { get; set; }

        public string CompanyCode { get; set; }

        public int DatabaseId { get; set; }
    }
}
