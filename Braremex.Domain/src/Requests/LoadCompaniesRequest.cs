/*
 * Selects the database and the user group whose companies are loaded.
 */
namespace Braremex.Domain.Requests
{
    public class LoadCompaniesRequest
    {
        public string Database { get; set; }
        public string UserGroup { get; set; }
    }
}
