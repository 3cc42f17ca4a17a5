/*
 * Carries the code, title, password and user group for a new user, and whether Windows
 * authenticates it.
 */
namespace Braremex.Domain.Requests
{
    public class AddUserRequest
    {
        public string Code { get; set; }

        public string Title { get; set; }

        public string Password { get; set; }

        public string UserGroup { get; set; }

        public bool IsWindowsAuthenticated { get; set; }
    }
}
