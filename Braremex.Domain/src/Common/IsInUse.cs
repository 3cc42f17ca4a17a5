namespace Braremex.Domain.Common
{
	/// <summary>
	/// This enumerated type provides facilities for determining if a resource is being used.
	/// It's main purpose is to facilitate <c>Company</c> deletions.
	/// </summary>
	public enum IsInUse
	{
		/// <summary>
		/// Implicit values 0 to 3; NotInUse is last, so appending keeps existing values.
		/// </summary>
		DoesNotExist,

		PossiblyInUse,

		DefinatelyInUse,

		NotInUse,

		NotFound = DoesNotExist
	}
}
