namespace Braremex.Domain.Common
{
	/// <summary>
	/// Specifies the status of a BudgetImpactVote.
	/// </summary>
	public enum BudgetStatus
	{
		/// <summary>
		/// The budget is not affected.
		/// </summary>
		Ok,

		/// <summary>
		/// The booking will cause a budget warning limit to be exceeded.
		/// </summary>
		/// <remarks>
		/// This value will only be seen when all the other impacts are <see cref="Ok"/>.
		/// </remarks>
		Warnings,

		/// <summary>
		/// The booking will cause a budget error limit to be exceeded.
		/// </summary>
		/// <remarks>
		/// This value will be seen when at least one of the other impacts are exceeding a warning limit.
		/// </remarks>
		Errors
	}
}
