namespace Braremex.Domain.Common
{
	/// <summary>
	/// An enumerated type defining which mode an Opera 3 instance is using.
	/// </summary>
	public enum ApplicationModes
	{
		/// <summary>
		/// The Accounting application mode.
		/// </summary>
		Accounting = 0,

		/// <summary>
		/// The Distribution application mode.
		/// </summary>
		Distribution = 1,

		/// <summary>
		/// The Sales application mode.
		/// </summary>
		Sales = 1,

		/// <summary>
		/// The Purchasing application mode.
		/// </summary>
		Purchasing = 2,

		/// <summary>
		/// The mode is not known.  This typically indicates an error has occurred.
		/// </summary>
		Unknown = 999
	}
}
