/*
 * Describes a user account: id, username, group id, title, email, and flags for Windows
 * authentication and active status.
 */
namespace Braremex.Domain
{
    public class User
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public int UsergroupId { get; set; }

        public string Title { get; set; }

        public string EmailAddress { get; set; }

        public bool WindowsAuthenticated { get; set; }

        public bool IsActive { get; set; }
    }
}
