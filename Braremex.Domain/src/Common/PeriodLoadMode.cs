namespace Braremex.Domain.Common
{
	/// <summary>
	/// A enumerated type specifying the loading mode for period lists.
	/// </summary>
	public enum PeriodLoadMode
	{
		/// <summary>
		/// Load all available periods.
		/// </summary>
		All = 0,

		/// <summary>
		/// Exclude all periods with dates later than the system date.
		/// </summary>
		ExcludeFutureDates = 1,

		/// <summary>
		/// Exlcude all periods with dates earlier than the system date.
		/// </summary>
		ExcludePastDates = 2,

		/// <summary>
		/// Only return Register periods.  Exclude all Normal periods.
		/// </summary>
		RegOnly = 3,

		/// <summary>
		/// Names PeriodService uses; CurrentOnly returns today's period.
		/// </summary>
		PostingOnly = ExcludeFutureDates, CurrentAndFuture = ExcludePastDates, CurrentOnly = 4
	}
}
