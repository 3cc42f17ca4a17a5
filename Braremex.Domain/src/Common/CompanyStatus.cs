namespace Braremex.Domain.Common
{
	/// <summary>
	/// represends the status of a Opera3 company database.
	/// </summary>
	public enum CompanyStatus
	{
		/// <summary>
		/// Indicates the company does not yet exist.
		/// </summary>
		DoesNotExist,

		/// <summary>
		/// A company database exists, but it has not yet been initialised with the first period.
		/// </summary>
		NotInUse,

		/// <summary>
		/// Company exists and has had initialised first period and is ready for use.
		/// </summary>
		InUse
	}
}
