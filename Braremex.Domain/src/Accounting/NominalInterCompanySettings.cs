/*
 * For one nominal code, names the server, database and company it links to, and records whether
 * the nominal is inter-company.
 */
namespace Braremex.Domain.Accounting
{
    public class NominalInterCompanySettings
    {
        public string NominalCode { get; set; }
        public string ServerName { get; set; }
        public string DatabaseCode { get; set; }
        public string CompanyCode { get; set; }
        public bool IsInterCompany { get; set; }
    }
}
