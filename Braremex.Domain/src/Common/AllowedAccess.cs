namespace Braremex.Domain.Common
{
	/// <summary>
	/// Values that represent the raw access to which a user is entitled.  This gauge the maximum privilege using FlagsAttribute concept.
	/// </summary>
	public enum AllowedAccess
	{
		/// <summary>
		/// No access value has been granted or declared.
		/// </summary>
		NotSet = int.MinValue,

		/// <summary>
		/// No access to the resource is available.
		/// </summary>
		NoAccess = 0,

		/// <summary>
		/// Allows selecting of information from within the resource.
		/// </summary>
		SelectAccess = 1,

		/// <summary>
		/// Allows updating of information within the resource.  This doesn't permit information to be deleted; only the <see cref="NoAccess"/> and
		/// <see cref="FullAccess"/> values will permit resource information to be deleted.
		/// </summary>
		UpdateAccess = 2,

		/// <summary>
		/// Allows unrestricted access to the resource; this permits all operations including creating and updating of information.
		/// </summary>
		FullAccess = 3,
	}
}
