namespace Braremex.Domain.Common
{
	/// <summary>
	/// Implicit values from 0, with NoCheck as the default value.
	/// </summary>
	public enum SecurityCheck
	{
		/// <summary>
		/// No security access checking is required.
		/// </summary>
		NoCheck,

		/// <summary>
		/// Checks that security allows transactions to be posted.
		/// </summary>
		Post,

		/// <summary>
		/// Checks that security allows changes to be made to transactions.
		/// </summary>
		Change,

		/// <summary>
		/// Checks that security allows transactions to be viewed.
		/// </summary>
		View
	}
}
