/*
 * Names the database and the company for a connection change.
 */
namespace Braremex.Domain.Requests {
    public class ChangeConnectionRequest {
        public string Database { get; set; }
        public string CompanyCode { get; set; }
    }
}
