namespace Braremex.Domain.Common
{
	/// <summary>
	/// Represents the type of keylist defined by its key.
	/// </summary>
	public enum KeyListType
	{
		/// <summary>
		/// The key does not resolve to an existing keylist.
		/// </summary>
		DoesNotExist,

		/// <summary>
		/// The key resolves to a non-hierarchical keylist.
		/// </summary>
		Normal,

		/// <summary>
		/// The key resolves to a hierarchical keylist.
		/// </summary>
		Hierarchical
	}
}
