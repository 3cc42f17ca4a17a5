namespace Braremex.Domain.Common
{
	/// <summary>
	/// Represents whether a feature is required.
	/// </summary>
	public enum IsRequired
	{
		/// <summary>
		/// This value indicates that a resource is not required by a requester.
		/// </summary>
		NotRequired,

		/// <summary>
		/// This value indicates that a resource is required by a requester.
		/// </summary>
		IsCompulsary,

		/// <summary>
		/// This value indicates that a resource may be requested, but it is not required.  Validation is minimal (or none).
		/// </summary>
		IsOptional
	}
}
