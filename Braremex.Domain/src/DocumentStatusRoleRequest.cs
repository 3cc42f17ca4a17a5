/*
 * Asks about a document type and status for a given user group.
 */
namespace Braremex.Domain
{
    public class DocumentStatusRoleRequest
    {
        public string DocumentType { get; set; }

        public string Status { get; set; }

        public string UserGroup { get; set; }
    }
}
