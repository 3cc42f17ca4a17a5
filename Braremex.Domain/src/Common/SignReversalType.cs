namespace Braremex.Domain.Common
{
	/// <summary>
	/// Indicates whether document lines are reversed in polarity (sign) to their counterpart
	/// in the source document.
	/// </summary>
	public enum SignReversalType
	{
		/// <summary>
		/// Sign reversal disabled.
		/// </summary>
		None = 0,

		/// <summary>
		/// Only the first line's amount value will have its polarity reversed.
		/// </summary>
		FirstLine = 1,

		/// <summary>
		/// All values except the first will have their polarities reversed.
		/// </summary>
		AllExceptFirst = 2
	}
}
