/*
 * Describes a user group by Id, Code and Title, with two integer password expiry settings.
 */
namespace Braremex.Domain.Accounting
{
	public class UserGroup
	{
		public int Id { get; set; }

		public string Code { get; set; }

		public string Title { get; set; }

		public int PasswordExpiry { get; set; }

		public int PasswordWarningExpiry { get; set; }
	}
}
