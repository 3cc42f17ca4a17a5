namespace Braremex.Domain.Common
{
	/// <summary>
	/// Types of periods in Opera 3.
	/// </summary>
	public enum PeriodTypes
	{
		/// <summary>
		/// Represents the catch-all period type for periods that do not exist in the nominal ledger period file.
		/// </summary>
		DoesNotExist = 0,

		/// <summary>
		/// The period is a normal period. With this type, it is posible that the period will be across two physical months.
		/// </summary>
		Normal = 1,

		/// <summary>
		/// Register period.  A Register Period is a Normal Period of one week only with the month in which it ends being recognised.
		/// </summary>
		Register = 2
	}
}
