/*
 * Names one role and ties it to a user group through a string, not an integer.
 */
namespace Braremex.Domain.Accounting
{
	public class UserGroupRole
    {
		public int Id { get; set; }

		public string UserGroup { get; set; }

		public string Name { get; set; }
	}
}
