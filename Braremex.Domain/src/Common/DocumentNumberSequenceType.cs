namespace Braremex.Domain.Common
{
	/// <summary>
	/// Denotes the type of numbering used in a document type.
	/// </summary>
	public enum DocumentNumberSequenceType
	{
		/// <summary>
		/// Explicit values keep stored codes fixed if members are reordered.
		/// </summary>
		None = 0,

		Automatic = 1,

		Ranged = 2,

		Controlled = 3
	}
}
