namespace Braremex.Domain.Common
{
	/// <summary>
	/// Indicates the type of change in progress for an entity to be updated in the core database.
	/// </summary>
	public enum ChangeType
	{
		/// <summary>
		/// The nature of the change has not / cannot be determined.
		/// </summary>
		Unspecified,

		/// <summary>
		/// A new record requires writing to the database.
		/// </summary>
		Addition,

		/// <summary>
		/// A record already exists; update it.
		/// </summary>
		Update,

		/// <summary>
		/// Requests that an existing record be deleted.
		/// </summary>
		Deletion
	}
}
