/*
 * Links a database id to a user group id for an application, with access level and allowed access
 * as integers.
 */
namespace Braremex.Domain
{
    public class DatabaseAccess
    {
        public int Id { get; set; }

        public int DatabaseId { get; set; }

        public int UsergroupId { get; set; }

        public string Application { get; set; }

        public int AccessLevel { get; set; }

        public int AllowedAccess { get; set; }
    }
}
