namespace Braremex.Domain.Common
{
	/// <summary>
	/// Indicates the type of relationship between two values.
	/// </summary>
	public enum ComparisonResult
	{
		/// <summary>
		/// The two values are same value.
		/// </summary>
		Equal = 0,

		/// <summary>
		/// The first value is greater than the second value.
		/// </summary>
		FirstIsGreater = 1,

		/// <summary>
		/// The first value is less than the second value.
		/// </summary>
		FirstIsLesser = -1
	}
}
