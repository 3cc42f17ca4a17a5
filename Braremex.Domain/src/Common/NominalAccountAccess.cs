namespace Braremex.Domain.Common
{
	/// <summary>
	/// Represents the results of checking access to a nominal + ledger account.
	/// </summary>
	public enum NominalAccountAccess
	{
		/// <summary>
		/// The ledger account code is not valid.
		/// </summary>
		InvalidAccount = -1,

		/// <summary>
		/// The nominal code is not valid.
		/// </summary>
		InvalidNominal = 0,

		/// <summary>
		/// The combination is valid.  Operation can proceed.
		/// </summary>
		Ok = 1,

		/// <summary>
		/// User level is too low for this nominal.
		/// </summary>
		AccessLevelTooLowForNominal = 2,

		/// <summary>
		/// The nominal doesn't allow input.
		/// </summary>
		InputNotAllowedToNominal = 3,

		/// <summary>
		/// The nominal account record defines blocks input to this account.
		/// </summary>
		NominalAccessBlocked = 4,

		/// <summary>
		/// User access level is too low for the account's ledger.
		/// </summary>
		AccessLevelTooLowForLedger = 5,

		/// <summary>
		/// The account's ledger does not allow input.
		/// </summary>
		InputNotAllowedToLedger = 6,

		/// <summary>
		/// The account record specifies blocking input to this account.
		/// </summary>
		LedgerAccessBlocked = 7,

		/// <summary>
		/// User access level is too low for the account.
		/// </summary>
		AccessLevelTooLowForAccount = 8,

		/// <summary>
		/// The account input allowed has been turned off.
		/// </summary>
		InputNotAllowedToAccount = 9,

		/// <summary>
		/// The account record specifies that input is not allowed.
		/// </summary>
		AccountAccessBlocked = 10
	}
}
