namespace Braremex.Domain.Common
{
	/// <summary>
	/// Represents the results of checking access to a nominal.
	/// </summary>
	public enum NominalAccess
	{
		/// <summary>
		/// Nominal code is not valid.
		/// </summary>
		InvalidNominal = 0,

		/// <summary>
		/// Nominal code provided is valid.
		/// </summary>
		Ok = 1,

		/// <summary>
		/// Opera 3 user level is too low.
		/// </summary>
		AccessLevelTooLow = 2,

		/// <summary>
		/// Nominal doesn't allow input.
		/// </summary>
		NoInputAllowed = 3,

		/// <summary>
		/// Nominal defined does not allow input.
		/// </summary>
		Blocked = 4
	}
}
