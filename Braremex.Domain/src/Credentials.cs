/*
 * Holds a user name and password pair.
 */
namespace Braremex.Domain
{
    public class Credentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
